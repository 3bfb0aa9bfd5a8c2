/*
 * Holds one filtering rule as four public fields, a Repeatable flag, tag name, tag index and
 * output pattern, all set by the constructor.
 */
namespace FavCommonData
{
    public class FilteringItem
    {
        public bool Repeatable;
        public string TagName;
        public string TagIndex;
        public string OutPattern;

        public FilteringItem(bool RepeatableParm, string TagNameParm, string TagIndexParm, string OutPatternParm)
        {
            Repeatable = RepeatableParm;
            TagName = TagNameParm;
            TagIndex = TagIndexParm;
            OutPattern = OutPatternParm;
        }
    }
}
