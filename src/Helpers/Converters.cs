namespace DalviLin.Helpers;

public static class Converters
{
    /// <summary>
    /// The colour of an HTML font color value: a colour name, or a hex value with or without its
    /// "#". A value that is neither gives black, the colour of uncoloured headlines.
    /// </summary>
    public static Color FromKnownName(string name)
    {
        string value = name.Trim();
        if (Color.TryParse(value, out Color color) || Color.TryParse("#" + value, out color))
            return color;
        return Colors.Black;
    }
}
