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
        /// Only updated by the change callback, so setting it directly never reaches the bindable
        /// property.
        /// </summary>
        public string MyAdID { get; set; }
        public string MyHeight { get; set; }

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
