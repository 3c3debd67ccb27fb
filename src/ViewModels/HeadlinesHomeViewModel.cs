/*
 * Fetches headline items from the DRFetchDR service and splits them into a flat feed plus left,
 * center and right column lists. It then merges the feed into the bound collection instead of
 * rebuilding it. GetHeadlinesHomeAsync checks IsBusy and network access, fills the staging list
 * and the column lists, clears the busy and refresh flags, then calls the merge. The merge runs on
 * the main thread under a one-slot semaphore and edits the bound collection in place by removing,
 * replacing, inserting and trimming items. Results come back as HTTP status codes: OK, Ambiguous
 * with no network, NoContent for a null result, and InternalServerError on an exception.
 */
using DalviLin.Services;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using Microsoft.Maui.Networking;
using System.Collections.Specialized;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace DalviLin.ViewModels;

public partial class HeadlinesHomeViewModel : BaseViewModel
{
  private readonly DRFetchDR dRService;
  /// <summary>
  /// Set false on every exit of a fetch that gets past the IsBusy check, including the offline one.
  /// </summary>
  [ObservableProperty]
  bool isRefreshing;

  /// <summary>
  /// Bound collection; after its first fill the merge changes it only item by item, so unchanged
  /// rows keep their place.
  /// </summary>
  public ObservableCollection<Models.IHeadlinesHome> HeadlinesHomeObservableCollection { get; } = new();
  /// <summary>
  /// Staging list rebuilt on each successful fetch and then compared against the bound collection.
  /// </summary>
  public List<Models.IHeadlinesHome> HeadlinesHomeObservableCollectionNew { get; } = new();
  /// <summary>
  /// Each column list is cleared on every fetch and starts with one header item before its
  /// section's items.
  /// </summary>
  public List<Models.IHeadlinesHome> ColumnLeftList { get; } = new();
  public List<Models.IHeadlinesHome> ColumnCenterList { get; } = new();
  public List<Models.IHeadlinesHome> ColumnRightList { get; } = new();

  private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
  CancellationTokenSource cts = new CancellationTokenSource();

  public HeadlinesHomeViewModel(DRFetchDR dRService)
  {
    this.dRService = dRService;
    this.HeadlinesHomeObservableCollection.CollectionChanged += HeadlinesHomeObservableCollection_CollectionChanged;
  }

  void HeadlinesHomeObservableCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
  {
  }
  /// <summary>
  /// Detaches the handler that the constructor attached.
  /// </summary>
  public void Dispose()
  {
    this.HeadlinesHomeObservableCollection.CollectionChanged -= HeadlinesHomeObservableCollection_CollectionChanged;
  }


  /// <summary>
  /// Awaits the fetch and drops its status result, so the refresh view gets a command over a plain
  /// Task.
  /// </summary>
  [RelayCommand]
  public async Task GetHeadlinesHomeForRefreshView()
  {
    await this.GetHeadlinesHomeAsync();
  }

  [RelayCommand]
  public async Task<HttpResponseMessage> GetHeadlinesHomeAsync()
  {
    // A running fetch wins, so a second call returns OK without fetching or touching IsRefreshing.
    if (IsBusy)
    {
      return new HttpResponseMessage(HttpStatusCode.OK);
    }

    if(!CheckingInternet())
    {
      // No fetch starts, so the pull's spinner stops here. While busy, the running fetch stops it.
      IsRefreshing = false;
      return new HttpResponseMessage(HttpStatusCode.Ambiguous);
    }

    IsBusy = true;

    try
    {
      var headlinesHomeList = await dRService.GetDR();

      // A null list returns NoContent; the finally below still clears both flags, and the bound
      // collection keeps its items.
      if (headlinesHomeList == null)
      {
        Console.WriteLine("<<< headlinesHomeList.Count is null >>>");
        return new HttpResponseMessage(HttpStatusCode.NoContent);
      }

      HeadlinesHomeObservableCollectionNew.Clear();
      ColumnLeftList.Clear();
      ColumnCenterList.Clear();
      ColumnRightList.Clear();

      ColumnLeftList.Add(new Models.DR_HEADER { text = Helpers.DRVariables.header_column_left });
      ColumnCenterList.Add(new Models.DR_HEADER { text = Helpers.DRVariables.header_column_center });
      ColumnRightList.Add(new Models.DR_HEADER { text = Helpers.DRVariables.header_column_right });

      // Items carry no section of their own: each DR_SECTION item sets the section for the items
      // after it, and items before the first one stay at 0 and are dropped.
      int sectionNum = 0;
      foreach (var v in headlinesHomeList)
      {
        if (v is Models.DR_SECTION)
        {
          sectionNum = (v as Models.DR_SECTION).pos;
        }
        HashSet<int> mainSections = new()
        {
          1,
          2,
          3,
          5,
          7,
          8,
          9
        };
        // Section headers pass only for sections 3, 5, 7 and 8; in sections 1, 2 and 9 only the
        // items under the header pass; sections 4 and 6 never reach the feed.
        if (mainSections.Contains(sectionNum)
          & (sectionNum != 1
          & sectionNum != 2
          & sectionNum != 9
          || !(v is Models.DR_SECTION)))
        {
          // Section 8 passes the filter only to place its ad below; its header and items stay out
          // of the feed, and its items go to the right column instead.
          if (sectionNum != 8)
          {
            HeadlinesHomeObservableCollectionNew.Add(v);
          }

        //#5
          if (sectionNum == 5
            & v is Models.DR_SECTION)
          {
            // The section 5 header is followed in the feed by an ad block and a separator;
            // sections 7 and 8 do the same with their own ad names.
            string adName = "bottomColumnLefttopColumnCenter";
            HeadlinesHomeObservableCollectionNew.Add(new Models.DR_Ad
            {
              adName = adName,
              adID = Helpers.AdUnits.GetAdID(adName),
              width = 300,
              height = 250
            });
            HeadlinesHomeObservableCollectionNew.Add(new Models.DR_HR());
          }

        //#7
          if (sectionNum == 7
            & v is Models.DR_SECTION)
          {
            string adName = "bottomColumnCentertopColumnRight";
            HeadlinesHomeObservableCollectionNew.Add(new Models.DR_Ad
            {
              adName = adName,
              adID = Helpers.AdUnits.GetAdID(adName),
              width = 300,
              height = 250
            });
            HeadlinesHomeObservableCollectionNew.Add(new Models.DR_HR());
          }

        //#8
          if (sectionNum == 8
            & v is Models.DR_SECTION)
          {
            // For section 8 the ad and separator appear with no header before them, because the
            // header was skipped above.
            string adName = "bottomColumnRight";
            HeadlinesHomeObservableCollectionNew.Add(new Models.DR_Ad
            {
              adName = adName,
              adID = Helpers.AdUnits.GetAdID(adName),
              width = 300,
              height = 250
            });
            HeadlinesHomeObservableCollectionNew.Add(new Models.DR_HR());
          }
        }

        // Items under sections 4, 6 and 8 also fill the column lists, headers excluded.
        if (sectionNum == 4 & v is not Models.DR_SECTION)
        {
          ColumnLeftList.Add(v);
        }
        if (sectionNum == 6 & v is not Models.DR_SECTION)
        {
          ColumnCenterList.Add(v);
        }
        if (sectionNum == 8 & v is not Models.DR_SECTION)
        {
          ColumnRightList.Add(v);
        }
      }
    }
    catch (Exception ex)
    {
      Console.WriteLine("Error is in HeadlinesHomeViewModel: " + ex.Message);
      return new HttpResponseMessage(HttpStatusCode.InternalServerError);
    }
    finally
    {
      // Runs on every exit from the build, including the NoContent and error returns, so the
      // spinner stops even when nothing is merged.
      IsBusy = false;
      IsRefreshing = false;
    }

    try
    {
      // Reached only when the build succeeded; IsBusy is already false here, and the semaphore
      // puts overlapping merges in order.
      await MergeNewHeadlinesIntoExistingHeadlinesAsync();
    }
    catch (Exception ex)
    {
      Console.WriteLine($"<<< Error is in MergeNewHeadlinesIntoExistingHeadlines();\n: {ex.Message} {ex.StackTrace} >>>");
      return new HttpResponseMessage(HttpStatusCode.InternalServerError);
    }
    finally
    {
      IsBusy = false;
      IsRefreshing = false;
    }
    return new HttpResponseMessage(HttpStatusCode.OK);
  }

  /// <summary>
  /// Only NetworkAccess.None counts as offline; any other state lets the fetch go ahead.
  /// </summary>
  bool CheckingInternet()
  {
    if (Connectivity.NetworkAccess == NetworkAccess.None)
    {
      return false;
    }
    return true;
  }

  public async Task MergeNewHeadlinesIntoExistingHeadlinesAsync()

  {
    // The bound collection raises change events for the UI, so every edit happens on the main
    // thread; the lock is taken inside, so merges queue there.
    await MainThread.InvokeOnMainThreadAsync(async () =>
    {
      await semaphore.WaitAsync();
      try
      {
        if (this.HeadlinesHomeObservableCollection == null)
        {
          Debug.WriteLine("<<< 0.HeadlinesHomeObservableCollection == null at Always >>>");
          return;
        }

        if (this.HeadlinesHomeObservableCollectionNew.Count > 0)
        {
          Debug.WriteLine("@@@ HeadlinesHomeObservableCollectionNew > 0, Let's get started!--------------------------->>");
          // First fill: the bound collection is empty, so the new items are appended in order with
          // no diff.
          if (this.HeadlinesHomeObservableCollection.Count <= 0)
          {
            foreach (var nKeyItem in this.HeadlinesHomeObservableCollectionNew)
            {
              this.HeadlinesHomeObservableCollection.Add(nKeyItem);
            }
            return;
          }

          // SequenceEqual compares item by item using each item's Equals, so an identical feed
          // raises no change events.
          if (this.HeadlinesHomeObservableCollection.SequenceEqual(this.HeadlinesHomeObservableCollectionNew))
          {
            Debug.WriteLine("<<< 1.Origin and New are already exactly identical! BYE!");
          }
          else
          {
            Debug.WriteLine("<<< 2.Origin and New are diffrentially identical   >>>");
            // Items missing from the new list are gathered first and removed afterwards, because
            // removing while enumerating the collection would throw.
            List<Models.IHeadlinesHome> remove = new();
            foreach (var originKeyItem in this.HeadlinesHomeObservableCollection)
            {
              if (!this.HeadlinesHomeObservableCollectionNew.Contains(originKeyItem))
              {
                Debug.WriteLine("@@@ originKeyItem is not in the HeadlinesHomeObservableCollection: " + originKeyItem);
                remove.Add(originKeyItem);
              }
            }

            foreach (var itemToRemove in remove)
            {
              Debug.WriteLine("@@@ remove: " + itemToRemove);
              this.HeadlinesHomeObservableCollection.Remove(itemToRemove);
            }

            // Positional pass: with bound [A,B,C] and new [A,D,C], B is removed above, leaving
            // [A,C]. Index 1 holds C, not D, so it is replaced, giving [A,D]. Index 2 is past the
            // end, so C is inserted, giving [A,D,C].
            int index = -1;
            foreach (var newKeyItem in this.HeadlinesHomeObservableCollectionNew)
            {
              index++;
              var currentItem = this.HeadlinesHomeObservableCollection.ElementAtOrDefault(index);

              // ElementAtOrDefault gives null past the end, so the insert lands at the end of the
              // collection.
              if (currentItem == null)
              {
                Debug.WriteLine("@@@ upsert: +++++++Add+++++++: " + newKeyItem);
                this.HeadlinesHomeObservableCollection.Insert(index, newKeyItem);
                continue;
              }
              else if (!currentItem.Equals(newKeyItem))
              {
                Debug.WriteLine("@@@ upsert: " + newKeyItem);
                this.HeadlinesHomeObservableCollection[index] = newKeyItem;
              }
            }

            // Trims leftovers the earlier passes keep, such as repeats: bound [A,A,A] with new [A]
            // removes nothing above and matches index 0, so indices 2 and 1 are removed here,
            // starting from the end.
            if (this.HeadlinesHomeObservableCollection.Count > this.HeadlinesHomeObservableCollectionNew.Count)
            {
              Debug.WriteLine("@@@ this.HeadlinesHomeObservableCollection.Count: " + this.HeadlinesHomeObservableCollection.Count);
              Debug.WriteLine("@@@ that.HeadlinesHomeObservableCollection.Count: " + this.HeadlinesHomeObservableCollection.Count);
              for (int ic = this.HeadlinesHomeObservableCollection.Count - 1; ic >= this.HeadlinesHomeObservableCollectionNew.Count; ic--)
              {
                Debug.WriteLine("@@@ remove: " + ic);
                this.HeadlinesHomeObservableCollection.RemoveAt(ic);
              }
            }
          }
        }
        else
        {
          Debug.WriteLine("<<< HeadlinesHomeObservableCollectionNew is null! BYE! >>>");
        }
        return;
      }
      catch (Exception ex)
      {
        Console.WriteLine($"<<< Error is in MergeNewHeadlinesIntoExistingHeadlinesAsync();\n: {ex.Message} {ex.StackTrace} >>>");
        // Rethrown so the caller's catch turns it into InternalServerError; the finally still
        // releases the semaphore.
        throw;
      }
      finally
      {
        semaphore.Release();
      }
    });
  }
}
