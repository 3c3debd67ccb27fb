namespace DalviLin.Models
{
    /// <summary>
    /// The item type of every headline list; HomePageCustomTemplateSelector picks each item's
    /// template by its concrete type.
    /// </summary>
    public interface IHeadlinesHome
    {
    }
}
