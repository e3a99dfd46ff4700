/*
 * Public-field data holder for a block: four doubles for position and size, an ordering number,
 * link targets, idle-interaction settings and a software path.
 */
using System;

namespace NorvaLix.Models
{
    class BlockDetail
    {
        public string ID;
        public Double Top;
        public Double Left;
        public Double Width;
        public Double Height;
        public int Ordering;
        public string LinkCampaignID;
        public string LinkInsideLayoutDirection;
        public int IdleInteractiveDuration;
        public string IdleInteractiveAction;
        public string SoftwarePath;
    }
}
