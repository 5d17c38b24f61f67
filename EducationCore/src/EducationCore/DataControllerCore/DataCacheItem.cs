/*
 * Pairs a string key with an untyped object value for caching.
 */
namespace EducationCore.DataControllerCore {
    public class DataCacheItem
    {
        public string Key { get; set; }
        public object Value { get; set; }
    }
}
