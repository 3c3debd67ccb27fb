/*
 * Maps each headline-list item to a DataTemplate by matching its runtime type against fifteen type
 * patterns, each returning one of the fifteen template properties; MAUI reaches OnSelectTemplate
 * through the base class's SelectTemplate.
 */
namespace DalviLin.Models
{
    /// <summary>
    /// Gives each item type of the headline lists its template from SharedResources.xaml; an item
    /// of another type gets none.
    /// </summary>
    public class HomePageCustomTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each property stays null until it is assigned, and an unassigned one gives its item type
        /// null, just as an unlisted type gets.
        /// </summary>
        public DataTemplate DR_WebVersion_Template { get; set; }
        public DataTemplate DR_Headlines_Template { get; set; }
        public DataTemplate DR_Headlines_Main_Template { get; set; }
        public DataTemplate DR_IMG_Template { get; set; }
        public DataTemplate DR_IMG_Main_Template { get; set; }
        public DataTemplate DR_IMG_Logo_Template { get; set; }
        public DataTemplate DR_IMG_LINKED_Template { get; set; }
        public DataTemplate DR_SECTION_Template { get; set; }
        public DataTemplate DR_PLAINTEXT_Template { get; set; }
        public DataTemplate DR_HR_Template { get; set; }
        public DataTemplate DR_doubleBreak_Template { get; set; }
        public DataTemplate DR_Urgent_Template { get; set; }
        public DataTemplate DR_URGENT_AD_Template { get; set; }
        public DataTemplate DR_HEADER_Template { get; set; }
        public DataTemplate DR_AD_Template { get; set; }

        /// <summary>
        /// Patterns are tried top to bottom and the first match wins, so an item deriving from two
        /// listed types takes the earlier one's template; container is ignored. For example, a
        /// DR_HR item gets DR_HR_Template and a string gets null.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container) => item switch
        {
            DR_WebVersion_Headline => DR_WebVersion_Template,
            DR_Headline => DR_Headlines_Template,
            DR_Headlines_Main => DR_Headlines_Main_Template,
            DR_IMG => DR_IMG_Template,
            DR_IMG_Main => DR_IMG_Main_Template,
            DR_IMG_Logo => DR_IMG_Logo_Template,
            DR_IMG_LINKED => DR_IMG_LINKED_Template,
            DR_SECTION => DR_SECTION_Template,
            DR_PLAINTEXT => DR_PLAINTEXT_Template,
            DR_HR => DR_HR_Template,
            DR_doubleBreak => DR_doubleBreak_Template,
            DR_Urgent => DR_Urgent_Template,
            DR_URGENT_AD => DR_URGENT_AD_Template,
            DR_HEADER => DR_HEADER_Template,
            DR_Ad => DR_AD_Template,
            _ => null
        };
    }
}
