using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;
using DalviLin.Helpers;
using DalviLin.ViewModels;

namespace DalviLin.Views;

/// <summary>
/// The push switches, which subscribe the device's SNS endpoint to their topics, and dark mode.
/// </summary>
public partial class SettingsPage : ContentPage
{
    const string noEndpointHint = "If you can't get these notification toggles to stay on, try: delete app, reboot, re-install, tap Allow.";

    readonly SettingsViewModel viewModel = Startup.ServiceProvider.GetService<SettingsViewModel>();

    public SettingsPage()
    {
        InitializeComponent();
        BindingContext = viewModel;

        // With no endpoint stored there is nothing to subscribe, so the push switches are disabled.
        bool noEndpoint = string.IsNullOrEmpty(Preferences.Get(DRVariables.preference_EndpointArn, string.Empty));
        if (noEndpoint)
            notificationsHeading.Text = $"Notifications {noEndpointHint}";

        foreach (var pushSwitch in new[] { sirenSwitch, bannerSwitch, highlightSwitch })
        {
            pushSwitch.IsToggled = Preferences.Get(pushSwitch.StyleId, false);
            pushSwitch.IsEnabled = !noEndpoint;
            pushSwitch.Toggled += OnPushSwitchToggled;
        }

        darkModeSwitch.IsToggled = Preferences.Get(DRVariables.switch_darkMode, false);
        darkModeSwitch.Toggled += OnDarkModeToggled;
    }

    /// <summary>
    /// Stores the switch, then unsubscribes the endpoint from every topic and subscribes it again
    /// to the topics whose switches are on.
    /// </summary>
    async void OnPushSwitchToggled(object sender, ToggledEventArgs e)
    {
        viewModel.IsBusy = true;
        Preferences.Set(((Switch)sender).StyleId, e.Value);
        // A user who has set a switch is no longer put on "all" at launch.
        Preferences.Set(DRVariables.preference_virginSwitch, "nolonger");
        await UnsubscribeAll();
        await Subscribe("", "");
        viewModel.IsBusy = false;
    }

    void OnDarkModeToggled(object sender, ToggledEventArgs e)
    {
        Preferences.Set(DRVariables.switch_darkMode, e.Value);
        Application.Current.UserAppTheme = e.Value ? AppTheme.Dark : AppTheme.Light;
    }

    #region -------------------- Push topics on SNS --------------------

    /// <summary>
    /// The subscriptions this device holds, comma separated, so that they can be ended.
    /// </summary>
    const string preference_SubscriptionArns = "SubscriptionArns";

    static readonly Dictionary<string, string> switchTopics = new()
    {
        [DRVariables.switch_notifications_siren] = DRVariables.sns_topicArn_sirens,
        [DRVariables.switch_notifications_banner] = DRVariables.sns_topicArn_banners,
        [DRVariables.switch_notifications_highlighted] = DRVariables.sns_topicArn_highlighted,
    };

    /// <summary>
    /// The launch's endpoint check, which a subscription waits for when it needs the stored
    /// endpoint.
    /// </summary>
    static Task endPointCheck = Task.CompletedTask;

    static AmazonSimpleNotificationServiceClient CreateSnsClient()
    {
        var config = new AmazonSimpleNotificationServiceConfig();
        if (!string.IsNullOrEmpty(DRVariables.url_sns_service))
            config.ServiceURL = DRVariables.url_sns_service;
        return new AmazonSimpleNotificationServiceClient(config);
    }

    static async Task CreateEndPoint(IAmazonSimpleNotificationService sns, string deviceToken)
    {
        var response = await sns.CreatePlatformEndpointAsync(new CreatePlatformEndpointRequest
        {
            PlatformApplicationArn = DeviceInfo.Platform == DevicePlatform.Android
                ? DRVariables.sns_platformApplicationArn_android
                : DRVariables.sns_platformApplicationArn_iOS,
            Token = deviceToken
        });
        Preferences.Set(DRVariables.preference_EndpointArn, response.EndpointArn);
    }

    /// <summary>
    /// Creates the device's platform endpoint from its push token when none is stored; when one
    /// is, brings its token and Enabled flag up to date, or creates it again if SNS no longer
    /// knows it.
    /// </summary>
    public static Task CheckEndPointARN() => endPointCheck = CheckEndPointArnAsync();

    static async Task CheckEndPointArnAsync()
    {
        string deviceToken = Preferences.Get(DRVariables.preference_deviceToken, string.Empty);
        if (string.IsNullOrEmpty(deviceToken))
            return;

        string endpointArn = Preferences.Get(DRVariables.preference_EndpointArn, string.Empty);
        try
        {
            using var sns = CreateSnsClient();
            if (string.IsNullOrEmpty(endpointArn))
            {
                await CreateEndPoint(sns, deviceToken);
                return;
            }

            try
            {
                var attributes = (await sns.GetEndpointAttributesAsync(new GetEndpointAttributesRequest { EndpointArn = endpointArn })).Attributes;
                if (attributes.GetValueOrDefault("Token") != deviceToken
                    || !string.Equals(attributes.GetValueOrDefault("Enabled"), "true", StringComparison.OrdinalIgnoreCase))
                {
                    await sns.SetEndpointAttributesAsync(new SetEndpointAttributesRequest
                    {
                        EndpointArn = endpointArn,
                        Attributes = new() { ["Token"] = deviceToken, ["Enabled"] = "true" }
                    });
                }
            }
            catch (NotFoundException)
            {
                await CreateEndPoint(sns, deviceToken);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"<<< CheckEndPointARN : {ex.Message} >>>");
        }
    }

    /// <summary>
    /// Subscribes the endpoint (the stored one when endpointArn is empty) to topic, or, when topic
    /// is empty, to the topic of each push switch that is on.
    /// </summary>
    public static async Task Subscribe(string topic, string endpointArn)
    {
        await endPointCheck;
        if (string.IsNullOrEmpty(endpointArn))
            endpointArn = Preferences.Get(DRVariables.preference_EndpointArn, string.Empty);

        IEnumerable<string> topicArns = string.IsNullOrEmpty(topic)
            ? switchTopics.Where(s => Preferences.Get(s.Key, false)).Select(s => s.Value)
            : [DRVariables.sns_arn + topic];
        try
        {
            using var sns = CreateSnsClient();
            var subscriptionArns = StoredSubscriptionArns();
            foreach (var topicArn in topicArns)
                subscriptionArns.Add((await sns.SubscribeAsync(new SubscribeRequest(topicArn, "application", endpointArn))).SubscriptionArn);
            Preferences.Set(preference_SubscriptionArns, string.Join(",", subscriptionArns.Distinct()));
        }
        catch (Exception ex)
        {
            Console.WriteLine($"<<< Subscribe {topic} : {ex.Message} >>>");
        }
    }

    static async Task UnsubscribeAll()
    {
        try
        {
            using var sns = CreateSnsClient();
            foreach (var subscriptionArn in StoredSubscriptionArns())
                await sns.UnsubscribeAsync(subscriptionArn);
            Preferences.Remove(preference_SubscriptionArns);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"<<< UnsubscribeAll : {ex.Message} >>>");
        }
    }

    static List<string> StoredSubscriptionArns() =>
        Preferences.Get(preference_SubscriptionArns, string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();

    #endregion -------------------- Push topics on SNS --------------------
}
