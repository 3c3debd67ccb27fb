{"COLUMNS":["LABEL","HREF","MINUTESAGO","HIGHLIGHTED","SIREN","BANNER"],
"DATA":[
["STORM WARNING ISSUED FOR THE NORTH COAST","https://news.example/urgent/storm-warning",5,true,true,false],
["MAYOR RESIGNS","https://news.example/urgent/mayor-resigns",95,false,false,true],
["POWER RESTORED ACROSS THE CITY","https://news.example/urgent/power-restored",60,false,false,false],
["SEND US YOUR STORM PHOTOS","mailto:photos@newsdesk.example",200,true,false,true]
]}
