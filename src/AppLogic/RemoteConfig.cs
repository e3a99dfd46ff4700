namespace NorvaLix.AppLogic
{
    /// <summary>
    /// Values of the player settings that the back office sets remotely.
    /// </summary>
    class RemoteConfig
    {
        /// <summary>player.program_on_top: keep the signage window above other windows.</summary>
        public enum program_on_top
        {
            DISABLE = 0,
            ENABLE = 1
        }

        /// <summary>player.hidden_cursor: hide the mouse cursor over the signage window.</summary>
        public enum HIDDEN_CURSOR
        {
            OFF = 0,
            ON = 1
        }
    }
}
