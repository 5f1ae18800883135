/*
 * Replaces all previously imported data with the contents of a zip archive: a session JSON, three
 * dictionary JSON files and the files referenced by the session's material images. The session
 * version is checked before anything is extracted. Image files go into per-type folders under a
 * directory named by the session Id, and each image path is rewritten to its extracted location.
 * Session and dictionaries are then stored, with the session's dictionary references held back
 * until a first save and restored for a second one.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Desktop.Model;
using Desktop.Model.Abstract;
using Desktop.Model.Dictionaries;
using Desktop.Utilities;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using Desktop.Storage;
using static System.Net.Mime.MediaTypeNames;

namespace Desktop.Transfer
{
    public class ImportNotice
    {
        private readonly StorageContext _context;
        private readonly ILogger<ImportNotice> _logger;
        private readonly IConfiguration _configuration;

        public ImportNotice(StorageContext context, ILogger<ImportNotice> logger, IConfiguration configuration)
        {
            (_context, _logger, _configuration) = (context, logger, configuration);
        }

        /// <summary>
        /// Returns the stored session, or null when the final save reports no success. The log of
        /// skipped images is collected but not returned.
        /// </summary>
        public async Task<UserSession> Import(string rootDir, string sourcePath)
        {
            // The earlier data is gone before the import below starts.
            await DeletePreviousImportedData();

            var log = new StringBuilder();
            // Entry names are read with Settings.ZipEncoding. leaveOpen is true, so the file
            // stream is closed by its own using.
            using var zipStream = File.Open(sourcePath, FileMode.Open);
            using var archive = new ZipArchive(zipStream, ZipArchiveMode.Read, true, Settings.ZipEncoding);

            // A missing entry, or more than one entry matching the name, makes LoadSessionData
            // throw, so the import stops before any file is written.
            var userSession = LoadSessionData<UserSession>(archive, "Data\\session.json");
            if (!IsValidVersion(userSession.SpoVersion))
            {
                throw new InvalidVersionException("Notice " + sourcePath + " has an invalid version " + (userSession.SpoVersion ?? string.Empty));
            }

            var campaigns = LoadSessionData<Campaign[]>(archive, "Data\\campaigns.json");
            var commissions = LoadSessionData<Commission[]>(archive, "Data\\commissions.json");
            var subjects = LoadSessionData<SubjectRF[]>(archive, "Data\\subjectsRF.json");

            var rootDirectory = Directory.CreateDirectory(Path.Combine(rootDir, userSession.Id.ToString()));

            // Small and Media images share the Files folder, and Big and BigMedia share BigFiles.
            // Calling CreateSubdirectory twice with the same name returns the existing folder.
            var targetDirectories = new Dictionary<DigitalImageType, DirectoryInfo>
            {
                {DigitalImageType.Small, rootDirectory.CreateSubdirectory("Files")},
                {DigitalImageType.Media, rootDirectory.CreateSubdirectory("Files")},
                {DigitalImageType.Big, rootDirectory.CreateSubdirectory("BigFiles")},
                {DigitalImageType.BigMedia, rootDirectory.CreateSubdirectory("BigFiles")},
                {DigitalImageType.Payment, rootDirectory.CreateSubdirectory("PaymentFiles")},
                {DigitalImageType.Agreement, rootDirectory.CreateSubdirectory("AgreementFiles")},
            };

            if (userSession.Materials != null)
                foreach (var material in userSession.Materials)
                {
                    ExtractFilesForMaterial(material.Images, targetDirectories, archive, log);
                }

            // A session whose Id is already stored is updated rather than added.
            var sessionsCount = _context.UserSessions.Count(x => x.Id == userSession.Id);
            if (sessionsCount == 0)
            {
                _context.UserSessions.Add(userSession);
            }
            else
            {
                _context.UserSessions.Update(userSession);
            }

            // The three references are set aside and cleared, so the first save stores the session
            // without them while the dictionary rows are added in the same batch.
            var (campaign, commission, participantRegion) = (userSession.CandidateCampaignId, userSession.CandidateCommissionId, userSession.ParticipantRegionId);
            (userSession.CandidateCampaignId, userSession.CandidateCommissionId, userSession.ParticipantRegionId) = (null, null, null);

            UpdateDictionary(campaigns);
            UpdateDictionary(commissions);
            UpdateDictionary(subjects);

            await _context.StorageSaveChangesAsync();
            
            (userSession.CandidateCampaignId, userSession.CandidateCommissionId, userSession.ParticipantRegionId) = (campaign ?? campaigns.FirstOrDefault()?.Id , commission, participantRegion);

            // After the first save, the references are restored, with a missing campaign falling
            // back to the first campaign in the archive, and saved a second time.
            return await _context.StorageSaveChangesAsync() ? userSession : null;
        }

        /// <summary>
        /// Десериализует часть архива из json.
        /// </summary>
        private static T LoadSessionData<T>(ZipArchive archive, string entityName)
        {
            // Forward slashes in entry names are turned into backslashes before comparing, so
            // "Data/session.json" matches the "Data\\session.json" argument.
            var sessionDataEntry = archive.Entries.SingleOrDefault(e => e.FullName.Replace('/', '\\') == entityName);
            if (sessionDataEntry == null)
                throw new InvalidDataException("Invalid achive structure. Session data file is missing");

            using var reader = new StreamReader(sessionDataEntry.Open());
            return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
        }

        private static void ExtractFilesForMaterial(IEnumerable<DigitalImage> images,
            IReadOnlyDictionary<DigitalImageType, DirectoryInfo> dirs, ZipArchive archive, StringBuilder log)
        {
            if (images == null)
                return;

            foreach (var image in images)
            {
                // Images with an empty path, with no matching archive entry, or with a target
                // outside their folder are skipped with a line in the log rather than an error.
                if (string.IsNullOrWhiteSpace(image.Path))
                {
                    log.AppendLine($"Unable to copy entry for image {image.Id}: path is empty");
                    continue;
                }

                var path = image.Path;

                var entry = archive.GetEntry(path);
                if (entry == null)
                {
                    log.AppendLine($"Unable to find entry for image {image.Id} with path {path}");
                    continue;
                }

                // These folders already exist under the session directory, so the first segment is
                // dropped: "BigFiles/scan.pdf" becomes "scan.pdf" inside the BigFiles folder.
                if (path.StartsWith("BigFiles") || path.StartsWith("PaymentFiles") || path.StartsWith("AgreementFiles"))
                    path = Path.Combine(path.Replace('/', '\\').Split('\\').Skip(1).ToArray());

                // The indexer throws KeyNotFoundException for an image type that has no folder in
                // the table built by Import.
                var baseDirPath = dirs[image.Type].FullName;
                var outputFilePath = Path.Combine(baseDirPath, path);
                if (!IsInsideDirectory(baseDirPath, outputFilePath))
                {
                    log.AppendLine($"Unable to copy entry for image {image.Id}: path {image.Path} is outside of the target directory");
                    continue;
                }

                // An existing file at the target is overwritten. From then on, the image points to
                // its extracted absolute location.
                entry.ExtractToFile(outputFilePath, true);
                image.Path = outputFilePath;
            }
        }

        private static bool IsInsideDirectory(string baseDirPath, string filePath)
        {
            var basePrefix = Path.GetFullPath(baseDirPath);
            // The trailing separator stops a sibling such as "Files2" from passing as inside
            // "Files". GetFullPath resolves ".." segments first, so "..\\x" under the base fails
            // the check; case is ignored.
            if (!basePrefix.EndsWith(Path.DirectorySeparatorChar))
                basePrefix += Path.DirectorySeparatorChar;

            var fullPath = Path.GetFullPath(filePath);
            return fullPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase);
        }

        private void UpdateDictionary<T>(IEnumerable<T> values) where T : BaseEntity
        {
            // Only Ids are loaded. Each incoming row is added when its Id is new and updated
            // otherwise, so stored rows missing from the import stay.
            var storedIds = _context
                .Set<T>()
                .Select(x => x.Id)
                .ToHashSet();
            var added = values.Where(x => !storedIds.Contains(x.Id));
            var updated = values.Where(x => storedIds.Contains(x.Id));
            _context.Set<T>().AddRange(added);
            _context.Set<T>().UpdateRange(updated);
        }

        private async Task DeletePreviousImportedData()
        {
            // Sessions are removed in their own save before the three dictionaries are removed in
            // a second one.
            _context.UserSessions.RemoveRange(_context.UserSessions);
            await _context.SaveChangesAsync();
            _context.CampaignDictionary.RemoveRange(_context.CampaignDictionary);
            _context.CommissionDictionary.RemoveRange(_context.CommissionDictionary);
            _context.SubjectRFDictionary.RemoveRange(_context.SubjectRFDictionary);
            await _context.SaveChangesAsync();

            try
            {
                // A failure to delete the files folder, including a folder that does not exist, is
                // only logged, and the import goes on.
                Directory.Delete(Settings.RootDir, true);
            }
            catch (Exception e)
            {
                _logger.LogError($"Ошибка загрузки справочника:\nMessage = {e.Message}\nStackTrace = {e.StackTrace}");
            }
        }

        private bool IsValidVersion(string version)
        {
            // current program version
            var currentSoftwareVersion = _configuration["Version"];
            // Without a configured Version, every archive is rejected.
            if (currentSoftwareVersion == null)
            {
                return false;
            }

            // missing version
            if (version == null)
            {
                // An archive that carries no version is accepted.
                return true;
            }

            // parse major versions
            var currentSoftwareMajor = int.Parse(currentSoftwareVersion.Split(".")[0]);
            // Only the part before the first dot counts: a current "2.4" accepts "2.9" and "1.0"
            // but rejects "3.0". A non-numeric major part makes int.Parse throw.
            var otherSoftwareMajor = int.Parse(version.Split(".")[0]);

            return otherSoftwareMajor <= currentSoftwareMajor;
        }
    }
}
