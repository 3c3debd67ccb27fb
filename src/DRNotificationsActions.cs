using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DalviLin
{
    public static class DRNotificationsActions
    {
        //PropertyChanged - call aws services to subscribe or unsubscribe
        public static void SwitchPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            //check if it's a property changed
            if (e.PropertyName.Equals("IsToggled"))
            {
                //show activity spinner
                DRActions.ActivityShow();
                //nevr think of this as first run
                Application.Current.Properties["virginSwitch"] = "nolonger";
                // then fire operation on other thread 
                Switch s = (Switch)sender;
                // The value is stored through a main-thread post, so it may not be saved yet when
                // the background task starts.
                SetSwitchProperty(s.StyleId, s.IsToggled);
                // Unsubscribes from everything, then subscribes again. ContinueWith runs even if
                // the unsubscribe task faulted.
                Task.Run(async () =>
                {
                    await DRNotificationsRegister.UnSubscribeAll(showActivity: false);
                }).ContinueWith(t => DRNotificationsRegister.Subscribe("", ""));
            }
        }

        //set preference property for AWS SMS
        public static void SetSwitchProperty(string styleID, bool value)
        {
            // Application.Current.Properties is written only on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.Properties[styleID] = value;
                Application.Current.Properties["virginSwitch"] = "nolonger";
            });
        }

        //get preference property for AWS SMS
        public static bool GetSwitchProperty(string styleID)
        {
            bool value = false;
            if (Application.Current.Properties.ContainsKey(styleID))
            {
                // bool.Parse throws if the stored value is not a "True" or "False" string. A
                // missing key reads as false.
                value = bool.Parse(Application.Current.Properties[styleID].ToString());
            }
            return value;
        }

        //get preference property for AWS SMS
        public static string GetEndPointArn()
        {
            if (!Application.Current.Properties.ContainsKey("EndpointArn"))
            {
                // Null means no endpoint has been stored yet.
                return null;
            }
            return Application.Current.Properties["EndpointArn"].ToString();
        }

        //set preference property for AWS SMS
        public static void SetDeviceEndPoint(string deviceToken, string EndpointArn)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Null or empty arguments leave the stored values unchanged, so one value can be
                // updated without the other.
                if(string.IsNullOrEmpty(deviceToken).Equals(false))
                {
                    Application.Current.Properties["deviceToken"] = deviceToken;
                }
                if (string.IsNullOrEmpty(EndpointArn).Equals(false))
                {
                    Application.Current.Properties["EndpointArn"] = EndpointArn;
                }
            });
        }

        //set preference property for AWS SMS
        public static void SetEndpointArn(string EndpointArn)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (string.IsNullOrEmpty(EndpointArn).Equals(false))
                {
                    Application.Current.Properties["EndpointArn"] = EndpointArn;
                }
            });
        }

    }
}
