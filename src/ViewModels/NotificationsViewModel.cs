/*
 * Builds the notifications feed from two JSON sources, an urgent ad list and an urgent list, and
 * shows it through the bound NotificationsList. LoadNotifications awaits GetDRUrgents twice and
 * turns the rows into display items: ads, a header, formatted entries with an age and flag
 * sublabel, and separators. It then swaps these items into the list on the main thread.
 * GetDRUrgents fetches with a one-minute timeout through a DRFetchDR taken from the service
 * provider and maps each DATA row by position into UrgentData. It returns null on a non-success
 * status or a timeout.
 */
using DalviLin.Models;
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Net.Http;
using CommunityToolkit.Mvvm.Input;
using DalviLin.Services;
using Microsoft.Extensions.DependencyInjection;

namespace DalviLin.ViewModels;

public partial class NotificationsViewModel : BaseViewModel
{
  public ObservableCollection<IHeadlinesHome> NotificationsList { get; } = new();

  public async Task LoadNotifications()
  {
    IsBusy = true;
    try
    {
      List<IHeadlinesHome> tempNotificationsList = new();
      // The ad list is fetched first and the urgent list after it, one after the other.
      List<UrgentData>? urgentsAd = await GetDRUrgents(true);
      List<UrgentData>? urgents = await GetDRUrgents();

      // A null ad list drops the ads and their two separators; the header below is added either
      // way.
      if (urgentsAd != null)
      {
        foreach (var v in urgentsAd)
        {
          tempNotificationsList.Add(new DR_URGENT_AD
          {
            href = v.Href,
            src = v.Label,
            width = v.width,
            height = v.height
          });
        }

        tempNotificationsList.Add(new DR_doubleBreak());
        tempNotificationsList.Add(new DR_HR());
      }

      tempNotificationsList.Add(new DR_HEADER { text = Helpers.DRVariables.header_urgent });
      if (urgents != null)
      {
        foreach (var v in urgents)
        {
          FormattedString fs = new();
          fs.Spans.Add(new Span
          {
            Text = v.Label,
            Style = (Style)Application.Current.Resources[Helpers.DRVariables.dr_style_headline_normal],
            TextColor = Colors.Black
          });
          // The entry is added holding this FormattedString, and the age span appended to the same
          // object later still shows in that entry.
          fs.Spans.Add(new Span { Text = Environment.NewLine });

          tempNotificationsList.Add(new DR_Urgent { textFormatted = fs, href = v.Href });
          string sublabel = "";
          var ts = TimeSpan.FromMinutes(v.MinutesAgo);
          // 95 minutes gives "1h 35m" and 1500 "25h 0m"; 60 or fewer show minutes only, e.g. "60m".
          if (v.MinutesAgo > 60)
          {
            sublabel = $"{(int)ts.TotalHours}h {ts.Minutes}m";
          }
          else
          {
            sublabel = $"{v.MinutesAgo}m";
          }

          // Flags are joined with commas after the age: highlighted plus banner at 5 minutes gives
          // 5m ago. Highlighted, Banner, and no flags leave just the age with ago.
          List<string> lstString = new();
          if (v.bHighlighted)
          {
            lstString.Add("Highlighted");
          }
          if (v.bSiren)
          {
            lstString.Add("Siren");
          }
          if (v.bBanner)
          {
            lstString.Add("Banner");
          }

          fs.Spans.Add(new Span
          {
            Text = sublabel + " ago. " + String.Join(", ", lstString),
            Style = (Style)Application.Current.Resources["drStyleUrgentSub"],
          });

          tempNotificationsList.Add(new DR_HR());
        }
        // The closing breaks and the empty section item are added only when the urgent list
        // loaded.
        tempNotificationsList.Add(new DR_doubleBreak());
        tempNotificationsList.Add(new DR_doubleBreak());
        tempNotificationsList.Add(new DR_doubleBreak());
        tempNotificationsList.Add(new DR_SECTION());
      }

      // The bound list is cleared and refilled on the main thread in one step, after every item is
      // built off it.
      await MainThread.InvokeOnMainThreadAsync(() =>
      {
        NotificationsList.Clear();
        foreach (var v in tempNotificationsList)
        {
          NotificationsList.Add(v);
        }
      });
    }
    catch (Exception) { }

    // Reached after success and after any exception, since the empty catch above swallows it.
    IsBusy = false;
  }

  public async Task<List<UrgentData>?> GetDRUrgents(bool bGetAd = false)
  {
    string urlToTest = bGetAd ? Helpers.DRVariables.url_dra_urgent_ad_json : Helpers.DRVariables.url_dra_urgent_json;
    Uri uri = new(urlToTest);
    CancellationTokenSource cts = new();
    var duration = TimeSpan.FromMinutes(1);
    // Cancels the request after one minute.
    cts.CancelAfter(duration);
    try
    {
      HttpResponseMessage result = await Startup.ServiceProvider.GetService<DRFetchDR>().GetFromUrlAsync(uri.ToString(), cts.Token);
      if (result.IsSuccessStatusCode)
      {
        var response = await result.Content.ReadAsStringAsync();

        DRJson drJson = JsonSerializer.Deserialize<DRJson>(response);
        List<UrgentData> urgents = new List<UrgentData>(drJson.DATA.Count);
        // Each row must hold at least six values. Columns 4 and 5 are flags for urgent rows but
        // width and height for ad rows, and a value that fails to parse becomes 0 or false.
        foreach (List<object> item in drJson.DATA)
        {
          UrgentData urgentData = new UrgentData
          {
            Label = item[0].ToString(),
            Href = item[1].ToString(),
            MinutesAgo = int.TryParse(item[2].ToString(), out int minutesAgo) ? minutesAgo : 0,
            bHighlighted = bool.TryParse(item[3].ToString(), out bool isHighlighted) && isHighlighted,
            bSiren = !bGetAd && bool.TryParse(item[4].ToString(), out bool isSiren) && isSiren,
            bBanner = !bGetAd && bool.TryParse(item[5].ToString(), out bool isBanner) && isBanner,
            width = bGetAd && int.TryParse(item[4].ToString(), out int adWidth) ? adWidth : 0,
            height = bGetAd && int.TryParse(item[5].ToString(), out int adHeight) ? adHeight : 0
          };
          urgents.Add(urgentData);
        }

        return urgents;
      }
    }
    catch (TaskCanceledException)
    {
      // Only a cancel from this method's own timeout shows the alert; either way the method
      // returns null.
      if (cts.Token.IsCancellationRequested)
      {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
          await Application.Current.MainPage.DisplayAlert("Get Timeout", "Please check internet and try again.", "OK");
        });
      }
    }
    return null;
  }

  /// <summary>
  /// Normalizes the input to trimmed upper case: yes gives true; a padded 0 parses as the number 0
  /// and gives false with a true return; null or abc returns false with retVal false.
  /// </summary>
  public static bool TryParseBool(object inVal, out bool retVal)
  {
    inVal = (inVal ?? "").ToString().Trim().ToUpper();
    switch (inVal)
    {
      case "TRUE":
      case "YES":
      case "T":
      case "Y":
        retVal = true;
        return true;
      case "FALSE":
      case "NO":
      case "F":
      case "N":
        retVal = false;
        return true;
      default:
        if (Double.TryParse((string)inVal, out double numVal))
        {
          retVal = numVal != 0;
          return true;
        }
        else
        {
          retVal = false;
          return false;
        }
    }
  }

  /// <summary>
  /// One parsed row; width and height are set only for ad rows, and the three flags only for urgent
  /// rows.
  /// </summary>
  public class UrgentData
  {
    public string Label { get; set; }
    public string Href { get; set; }
    public int MinutesAgo { get; set; }
    public bool bHighlighted { get; set; }
    public bool bSiren { get; set; }
    public bool bBanner { get; set; }
    public int width { get; set; }
    public int height { get; set; }
  }
  /// <summary>
  /// Mirrors the JSON: COLUMNS holds names, and DATA holds rows of mixed values that GetDRUrgents
  /// reads by position.
  /// </summary>
  public class DRJson
  {
    public List<string> COLUMNS { get; set; }
    public List<List<object>> DATA { get; set; }
  }
}
