{"COLUMNS":["IMAGE","HREF","MINUTESAGO","HIGHLIGHTED","WIDTH","HEIGHT"],
"DATA":[
["https://www.newsdesk.example/img/urgent-ad.png","https://ads.example/urgent-sponsor",0,false,300,50]
]}
