// Stand-in for Syncfusion.DataSource.Extensions.GroupResult: one group of a grouped data source,
// its key and the items in it.
using System.Collections;

namespace Syncfusion.DataSource.Extensions
{
    public class GroupResult
    {
        public GroupResult(object key, IEnumerable items)
        {
            Key = key;
            Items = items;
        }

        public object Key { get; }

        public IEnumerable Items { get; }
    }
}
