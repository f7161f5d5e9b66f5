// Stand-in for the host's SAS.Tasks.Toolkit.SasTask base class, written from what the task sets,
// overrides and reads. The host program sets Consumer before it calls Initialize.
using System.Windows.Forms;
using SAS.Shared.AddIns;

namespace SAS.Tasks.Toolkit
{
    public class SasTask
    {
        public string ProcsUsed { get; set; }
        public string ProductsRequired { get; set; }
        public bool RequiresData { get; set; }
        public string TaskCategory { get; set; }
        public string TaskDescription { get; set; }
        public string TaskName { get; set; }

        /// <summary>The host's view of the active data and the assigned server.</summary>
        public ISASTaskConsumer3 Consumer { get; set; }

        public virtual bool Initialize() { return true; }
        public virtual ShowResult Show(IWin32Window Owner) { return ShowResult.NotShowing; }
        public virtual string GetXmlState() { return ""; }
        public virtual void RestoreStateFromXml(string xmlState) { }
        public virtual string GetSasCode() { return ""; }
        public virtual int OutputDataCount { get { return 0; } }
    }
}
