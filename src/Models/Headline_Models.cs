/*
 * Model classes for the items of a headlines home list. Each class implements IHeadlinesHome and
 * value equality over a few of its own fields. Equals(object) and
 * IEquatable<IHeadlinesHome>.Equals give the same answer, and GetHashCode combines the same fields
 * that Equals compares. That lets items of one runtime type be matched across hash-based
 * collections and list comparisons, while items of different classes never match. Layout fields
 * such as sectionNo, width, height and adID are not part of identity in any class here.
 */
namespace DalviLin.Models
{
   
    /// <summary>
    /// A headline link. Two instances are equal when href and the string form of textFormatted
    /// match. sectionNo is ignored, so the same headline placed in two different sections still
    /// counts as one.
    /// </summary>
    public class DR_Headline :IHeadlinesHome, IEquatable<IHeadlinesHome>
    {
        public string href { get; set; }
        public FormattedString textFormatted { get; set; }
        public int sectionNo { get; set; }
        public bool Equals(IHeadlinesHome? other)        {
            // The exact runtime type must match, not just the interface. So a DR_Headline never
            // equals a DR_Headlines_Main with the same href and text, and the cast below cannot
            // fail.
            if (other == null || GetType() != other.GetType())
            {
                return false;
            }

            DR_Headline otherModel = (DR_Headline)other;
            // The FormattedString values are compared through ToString() rather than by reference.
            // Two separately built FormattedString objects therefore count as equal when their
            // string forms match.
            return href == otherModel.href && textFormatted.ToString() == otherModel.textFormatted.ToString();
        }

        public override bool Equals(object? obj)        {
            // The as-cast turns any object that does not implement IHeadlinesHome into null, and
            // the typed Equals returns false for null.
            return Equals(obj as IHeadlinesHome);
        }
        public override int GetHashCode()        {
            // The hash is built from the same two values Equals compares, so equal headlines
            // always hash alike, as hash-based collections require.
            return HashCode.Combine(href, textFormatted.ToString());
        }
    }

    /// <summary>
    /// An ad slot identified by adName alone. For example, two DR_Ad objects both named "x" are
    /// equal even if their adID, width, height or sectionNo differ.
    /// </summary>
    public class DR_Ad : IHeadlinesHome, IEquatable<IHeadlinesHome>
    {
        public string adName { get; set; }
        public  string adID { get; set; }
        public double width { get; set; }
        public double height { get; set; }
        public int sectionNo { get; set; }

        public bool Equals(IHeadlinesHome? other)        {
            if (other == null || GetType() != other.GetType())
            {
                return false;
            }

            DR_Ad otherModel = (DR_Ad)other;
            return adName == otherModel.adName ;
        }

        public override bool Equals(object? obj)        {
            return Equals(obj as IHeadlinesHome);
        }
        public override int GetHashCode()        {
            // Because Equals checks only adName, the hash must not include the other properties
            // either.
            return HashCode.Combine(adName);
        }
    }
    /// <summary>
    /// The web-version headline uses plain text instead of a FormattedString. Equality and hash use
    /// href and text, and adID plays no part.
    /// </summary>
    public class DR_WebVersion_Headline : IHeadlinesHome, IEquatable<IHeadlinesHome>
    {
        public string href { get; set; }      
        public string text { get; set; } 
        public string adID { get; set; }
        public int sectionNo { get; set; }

        public bool Equals(IHeadlinesHome? other)        {
            if (other == null || GetType() != other.GetType())
            {
                return false;
            }

            DR_WebVersion_Headline otherModel = (DR_WebVersion_Headline)other;
            // Plain string equality is ordinal and case-sensitive, so headlines that differ only
            // in letter case are distinct.
            return href == otherModel.href && text == otherModel.text;
        }

        public override bool Equals(object? obj)        {
            return Equals(obj as IHeadlinesHome);
        }
        public override int GetHashCode()        {
            return HashCode.Combine(href, text);
        }
    }

    /// <summary>
    /// Has the same shape and equality rule as DR_Headline. The runtime-type check keeps the two
    /// kinds apart, so a main headline and an ordinary headline with identical href and text are
    /// still unequal.
    /// </summary>
    public class DR_Headlines_Main : IHeadlinesHome, IEquatable<IHeadlinesHome>
    {
        public string href { get; set; }      
        public FormattedString textFormatted { get; set; }      
        public int sectionNo { get; set; }

        public bool Equals(IHeadlinesHome? other)        {
            if (other == null || GetType() != other.GetType())
            {
                return false;
            }

            DR_Headlines_Main otherModel = (DR_Headlines_Main)other;
            return href == otherModel.href && textFormatted.ToString() == otherModel.textFormatted.ToString();
        }

        public override bool Equals(object? obj)        {
            return Equals(obj as IHeadlinesHome);
        }
        public override int GetHashCode()        {
            return HashCode.Combine(href, textFormatted.ToString());
        }
    }

    


    /// <summary>
    /// An image identified by its src only. Two images with the same src in different sections are
    /// equal.
    /// </summary>
    public class DR_IMG : IHeadlinesHome, IEquatable<IHeadlinesHome>
    {
        public string src { get; set; }      
        public int sectionNo { get; set; }

        public bool Equals(IHeadlinesHome? other)        {
            if (other == null || GetType() != other.GetType())
            {
                return false;
            }

            DR_IMG otherModel = (DR_IMG)other;
            return src == otherModel.src;
        }

        public override bool Equals(object? obj)        {
            return Equals(obj as IHeadlinesHome);
        }
        public override int GetHashCode()        {
            return HashCode.Combine(src);
        }
    }

    /// <summary>
    /// Has the same shape as DR_IMG, but the type check means a DR_IMG and a DR_IMG_Main with the
    /// same src are not equal.
    /// </summary>
    public class DR_IMG_Main : IHeadlinesHome, IEquatable<IHeadlinesHome>
    {
        public string src { get; set; }      
        public int sectionNo { get; set; }

        public bool Equals(IHeadlinesHome? other)        {
            if (other == null || GetType() != other.GetType())
            {
                return false;
            }

            DR_IMG_Main otherModel = (DR_IMG_Main)other;
            return src == otherModel.src;
        }

        public override bool Equals(object? obj)        {
            return Equals(obj as IHeadlinesHome);
        }
        public override int GetHashCode()        {
            return HashCode.Combine(src);
        }
    }

    /// <summary>
    /// A linked logo image. Equality needs both href and src to match.
    /// </summary>
    public class DR_IMG_Logo : IHeadlinesHome, IEquatable<IHeadlinesHome>
    {
        public string href { get; set; }      
        public string src { get; set; }      
        public int sectionNo { get; set; }

        public bool Equals(IHeadlinesHome? other)        {
            if (other == null || GetType() != other.GetType())
            {
                return false;
            }

            DR_IMG_Logo otherModel = (DR_IMG_Logo)other;
            return href == otherModel.href && src == otherModel.src;
        }

        public override bool Equals(object? obj)        {
            return Equals(obj as IHeadlinesHome);
        }
        public override int GetHashCode()        {
            // The fields are listed in a different order than in Equals. That is harmless, because
            // the hash only has to be built from the same values.
            return HashCode.Combine(src,  href);
        }
    }

    /// <summary>
    /// A linked image with the same identity rule as DR_IMG_Logo, but it is kept distinct from it
    /// by runtime type.
    /// </summary>
    public class DR_IMG_LINKED : IHeadlinesHome, IEquatable<IHeadlinesHome>
    {
        public string href { get; set; }      
        public string src { get; set; }      
        public int sectionNo { get; set; }

        public bool Equals(IHeadlinesHome? other)        {
            if (other == null || GetType() != other.GetType())
            {
                return false;
            }

            DR_IMG_LINKED otherModel = (DR_IMG_LINKED)other;
            return href == otherModel.href && src == otherModel.src;
        }

        public override bool Equals(object? obj)        {
            return Equals(obj as IHeadlinesHome);
        }
        public override int GetHashCode()        {
            return HashCode.Combine(src,  href);
        }
    }

    /// <summary>
    /// Has no sectionNo. Identity is href plus src, and width and height are ignored, so the same
    /// urgent ad at another size counts as equal.
    /// </summary>
    public class DR_URGENT_AD :IHeadlinesHome, IEquatable<IHeadlinesHome>
    {
        public string href { get; set; }      
        public string src { get; set; }   
        public double width { get; set; }
        public double height { get; set; }

        public bool Equals(IHeadlinesHome? other)        {
            if (other == null || GetType() != other.GetType())
            {
                return false;
            }

            DR_URGENT_AD otherModel = (DR_URGENT_AD)other;
            return href == otherModel.href && src == otherModel.src;
        }

        public override bool Equals(object? obj)        {
            return Equals(obj as IHeadlinesHome);
        }
        public override int GetHashCode()        {
            return HashCode.Combine(src,  href);
        }
    }

    /// <summary>
    /// A section marker identified by both text and pos. For example, text "A" at pos 1 and text
    /// "A" at pos 2 are two different items. sectionNo is not compared.
    /// </summary>
    public class DR_SECTION:IHeadlinesHome, IEquatable<IHeadlinesHome>
    {
        public string text { get; set; }      
        public int pos { get; set; }     
        public int sectionNo { get; set; }

        public bool Equals(IHeadlinesHome? other)        {
            if (other == null || GetType() != other.GetType())
            {
                return false;
            }

            DR_SECTION otherModel = (DR_SECTION)other;
            return text == otherModel.text && pos == otherModel.pos;
        }

        public override bool Equals(object? obj)        {
            return Equals(obj as IHeadlinesHome);
        }
        public override int GetHashCode()        {
            return HashCode.Combine(text, pos);
        }
    }
    /// <summary>
    /// A header with only text. Two headers with the same text are always equal.
    /// </summary>
    public class DR_HEADER: IHeadlinesHome, IEquatable<IHeadlinesHome>
    {
        public string text { get; set; }      

        public bool Equals(IHeadlinesHome? other)        {
            if (other == null || GetType() != other.GetType())
            {
                return false;
            }

            DR_HEADER otherModel = (DR_HEADER)other;
            return text == otherModel.text;
        }

        public override bool Equals(object? obj)        {
            return Equals(obj as IHeadlinesHome);
        }
        public override int GetHashCode()        {
            return HashCode.Combine(text);
        }
    }

    /// <summary>
    /// A plain-text item compared on text only, with sectionNo ignored.
    /// </summary>
    public class DR_PLAINTEXT :IHeadlinesHome, IEquatable<IHeadlinesHome>
    {
        public string text { get; set; }      
        public int sectionNo { get; set; }

        public bool Equals(IHeadlinesHome? other)        {
            if (other == null || GetType() != other.GetType())
            {
                return false;
            }

            DR_PLAINTEXT otherModel = (DR_PLAINTEXT)other;
            return text == otherModel.text;
        }

        public override bool Equals(object? obj)        {
            return Equals(obj as IHeadlinesHome);
        }
        public override int GetHashCode()        {
            return HashCode.Combine(text);
        }
    }
    /// <summary>
    /// A horizontal-rule marker identified only by indexPosition. For example, markers at
    /// indexPosition 3 with bHR true and with bHR false compare equal, and so do markers in
    /// different sections.
    /// </summary>
    public class DR_HR :IHeadlinesHome, IEquatable<IHeadlinesHome>
    {
        public bool bHR { get; set; }      
        public int indexPosition { get; set; }
        public int sectionNo { get; set; }

        public bool Equals(IHeadlinesHome? other)        {
            if (other == null || GetType() != other.GetType())
            {
                return false;
            }

            DR_HR otherModel = (DR_HR)other;
            // Only the position matters here, so two rules placed at the same index collapse into
            // one item in any hash-based set.
            return indexPosition == otherModel.indexPosition;
        }

        public override bool Equals(object? obj)        {
            return Equals(obj as IHeadlinesHome);
        }
        public override int GetHashCode()        {
            return HashCode.Combine(indexPosition);
        }
    }

    /// <summary>
    /// Follows the same rule as DR_HR: identity is indexPosition alone, and the bDoubleBreak flag
    /// and sectionNo are ignored. It never equals a DR_HR at the same index, because the runtime
    /// types differ.
    /// </summary>
    public class DR_doubleBreak : IHeadlinesHome, IEquatable<IHeadlinesHome>
    {
        public bool bDoubleBreak { get; set; }      
        public int indexPosition { get; set; }
        public int sectionNo { get; set; }

        public bool Equals(IHeadlinesHome? other)        {
            if (other == null || GetType() != other.GetType())
            {
                return false;
            }

            DR_doubleBreak otherModel = (DR_doubleBreak)other;
            return indexPosition == otherModel.indexPosition;
        }

        public override bool Equals(object? obj)        {
            return Equals(obj as IHeadlinesHome);
        }
        public override int GetHashCode()        {
            return HashCode.Combine(indexPosition);
        }
    }

    /// <summary>
    /// An urgent headline with no sectionNo. Equality matches href and the string form of
    /// textFormatted, as DR_Headline does.
    /// </summary>
    public class DR_Urgent : IHeadlinesHome, IEquatable<IHeadlinesHome>
    {
        public string href { get; set; }      
        public FormattedString textFormatted { get; set; }

        public bool Equals(IHeadlinesHome? other)        {
            if (other == null || GetType() != other.GetType())
            {
                return false;
            }

            DR_Urgent otherModel = (DR_Urgent)other;
            return href == otherModel.href && textFormatted.ToString() == otherModel.textFormatted.ToString();
        }

        public override bool Equals(object? obj)        {
            return Equals(obj as IHeadlinesHome);
        }
        public override int GetHashCode()        {
            // Hashing uses the same href and ToString() value as Equals, so urgent items that
            // compare equal land in the same hash bucket.
            return HashCode.Combine(href, textFormatted.ToString());
        }
    }
}
