namespace Smart_Switch
{
    public static class myGlobals
    {
        /// <summary>
        /// Who writes a data class (its OWNER): DATA_SOURCE_NA is the user, anything else the program.
        /// </summary>
        public enum EDataSource
        {
            DATA_SOURCE_NA = -1,
            FEEDBACK_PRIMARY_INPUTS = 1
        }

        /// <summary>
        /// Motor-control units, the indices of MCONTROL_DATA.
        /// </summary>
        public enum EMControlUnitID
        {
            /// <summary>
            /// Used as indices, so values stay zero-based and consecutive.
            /// </summary>
            MC_UNIT_0 = 0,
            MC_UNIT_1 = 1
        }
    }
}
