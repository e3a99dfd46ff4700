/*
 * Groups file bookkeeping for one campaign uuid: a map from file to type, a map from file to
 * active flag, a download list and a full file list. Each collection stays null until it is
 * assigned.
 */
using System.Collections.Generic;

namespace NorvaLix.Models
{
    class CampaignFileResource
    {
        public Dictionary<string, string> dictTypeOfRemoteFiles
        {
            get;
            set;
        }
        public Dictionary<string, bool> dictActiveFiles
        {
            get;
            set;
        }
        public List<string> filesToDownload
        {
            get;
            set;
        }
        public string campaign_uuid
        {
            get;
            set;
        }
        public List<string> fileList
        {
            get;
            set;
        }
    }
}
