namespace DalviLin
{

    /// <summary>
    /// Bindable wrapper whose two settings are mirrored into plain string properties, so other code
    /// can read them without going through GetValue.
    /// </summary>
    public class AdMobView : ContentView
    {
        public static readonly BindableProperty MyAdIDProperty = BindableProperty.Create("MyAdID", typeof(string), typeof(AdMobView), "xx", propertyChanged: MyAdIDPropertyChanged);
        public static readonly BindableProperty MyHeightProperty = BindableProperty.Create("MyHeightID", typeof(string), typeof(AdMobView), "xx", propertyChanged: MyHeightPropertyChanged);

        /// <summary>
        /// Updated by the change callback and starting at the bindable property's default, so
        /// setting it directly never reaches the bindable property.
        /// </summary>
        public string MyAdID { get; set; } = (string)MyAdIDProperty.DefaultValue;
        public string MyHeight { get; set; } = (string)MyHeightProperty.DefaultValue;

        /// <summary>
        /// Fires only when the value differs from the current one; a null value would throw on
        /// ToString.
        /// </summary>
        private static void MyAdIDPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((AdMobView)bindable).MyAdID = newValue.ToString();
        }
        private static void MyHeightPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((AdMobView)bindable).MyHeight = newValue.ToString();
        }

        public AdMobView()
        {
        }
    }
}
