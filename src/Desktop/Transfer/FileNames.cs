/*
 * Builds the paths an export uses. Files written to disk sit in one folder under the target, and
 * the notice and archive names carry the given date. The Archive* members are entry names relative
 * to the zip root, with the JSON data kept under a Data folder.
 */
using System.IO;
using Desktop.Utilities;

namespace Desktop.Transfer
{
    internal struct FileNames
    {
        public FileNames(string target, string root, string currentDate)
        {
            Target = FSHelper.GetValidPath(target);
            Root = FSHelper.GetValidFileName(root);

            _currentDate = currentDate;
        }

        public string Target { get; }
        public string Root { get; }

        /// <summary>
        /// The target passes through GetValidPath and the root through GetValidFileName first, so
        /// the combined folder is built from sanitised segments and the root stays one folder.
        /// </summary>
        private string Base => Path.Combine(Target, Root);
        public string RootFull => Base;

        public string Notice => Path.Combine(Base, "Уведомление_" + _currentDate + ".pdf");

        /// <summary>
        /// Each conclusion name goes through GetValidFileName before its extension is added. The
        /// file then lands in the same folder as the notice and the archive.
        /// </summary>
        public string PdfConclusion(string name) => Path.Combine(Base, FSHelper.GetValidFileName(name) + ".pdf");
        public string WordConclusion(string name) => Path.Combine(Base, FSHelper.GetValidFileName(name) + ".doc");

        public string Archive => Path.Combine(Base, "Агитматериалы_" + _currentDate + ".zip");

        public string ArchiveNotice => "___notice.xml";
        public string ArchiveUserSession => Path.Combine("Data", "session.json");

        public string ArchiveCampaigns => Path.Combine("Data", "campaigns.json");
        public string ArchiveCommissions => Path.Combine("Data", "commissions.json");
        public string ArchiveSubjectsRF => Path.Combine("Data", "subjectsRF.json");

        private string _currentDate;
    }
}
