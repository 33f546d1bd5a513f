/*
 * Holds one version string per hardware, firmware and software component, plus release dates.
 * Every value starts as "N/A" until it is set. Update copies a single named value from another
 * Version by reflection, so local values can be refreshed one at a time from an online copy.
 */
using System;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard
{
    [Serializable]
    public class Version
    {
        #region Getter & Setters

        public string WS800Hub { get; set; } = "N/A";
        public string WS800Mux { get; set; } = "N/A";
        public string WS800TxHub { get; set; } = "N/A";
        public string WS800TxRF { get; set; } = "N/A";
        public string WS800TxRFComp { get; set; } = "N/A";
        public string WS800TxEE { get; set; } = "N/A";
        public string WS800TxEEComp { get; set; } = "N/A";
        public string WS800CardRF { get; set; } = "N/A";
        public string WS800CardRFComp { get; set; } = "N/A";
        public string WS800CardEE { get; set; } = "N/A";
        public string WS800Decoder { get; set; } = "N/A";
        public string WS800Software { get; set; } = "N/A";
        public string WS800ReleaseDate { get; set; } = "N/A";

        public string DayMaster { get; set; } = "N/A";
        public string DaySlave { get; set; } = "N/A";
        public string DayFPGA { get; set; } = "N/A";
        public string DayTx { get; set; } = "N/A";
        public string DayReleaseDate { get; set; } = "N/A";

        public string DayBLMaster { get; set; } = "N/A";
        public string DayBLSlave { get; set; } = "N/A";

        public string Mondo { get; set; } = "N/A";
        public string Dialog10Master { get; set; } = "N/A";
        public string Dialog10STUSB { get; set; } = "N/A";

        #endregion

        #region Methods

        /// <summary>
        /// type must match a public property name exactly. GetProperty returns null for an unknown
        /// name, and the next line then throws. For example, Update("Mondo", online) sets
        /// this.Mondo to online.Mondo and returns that string.
        /// </summary>
        internal String Update(string type, Version onlineVersion)
        {
            var prop = GetType().GetProperty(type);
            var onlineVer = prop.GetValue(onlineVersion);
            prop.SetValue(this, onlineVer);
            // The cast holds because every public property of Version is a string.
            return (String)onlineVer;
        }

        #endregion
    }
}
