using System.Text;

namespace DalviLin.Helpers;

/// <summary>
/// .NET knows no encoding by the name "iso-2022-cn", which a .NET Standard 2.0 library asks for when
/// it loads; this provider answers that name with the ISO 2022 Simplified Chinese code page.
/// </summary>
public class CustomIso2022CnEncodingProvider : EncodingProvider
{
    const int Iso2022CnCodePage = 50227;

    public override Encoding GetEncoding(int codepage) => null;

    public override Encoding GetEncoding(string name) =>
        string.Equals(name, "iso-2022-cn", StringComparison.OrdinalIgnoreCase)
            ? CodePagesEncodingProvider.Instance.GetEncoding(Iso2022CnCodePage)
            : null;
}
