using System;
using Newtonsoft.Json;

namespace Rennonex.Model
{
    /// <summary>
    /// An entry of the download list as saved by v4.2.*; it is read in the old
    /// ActualDownloadItem layout.
    /// </summary>
    [Obsolete("For backward compatibility with v4.2.*")]
    public class DownloadItem
    {
        private readonly ActualDownloadItem _item = new ActualDownloadItem();

        public void ReadJson(JsonTextReader jsonTextReader)
        {
            _item.ReadJson(jsonTextReader);
        }

        public ActualDownloadItem ToActualDownloadItem()
        {
            return _item;
        }
    }
}
