/*
 * Loads a Windows-1251 XML dictionary file into a new user session, turning each element under
 * objects into a commission, campaign or subject entry tied to that session. Elements with other
 * names are skipped, while a known element missing a required field stops the whole import. Any
 * failure while reading or parsing is logged and rethrown wrapped before anything is saved. After
 * a first save gives the session its Id, the session's candidate campaign is set to one of its
 * imported campaigns and saved again.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Desktop.Utilities;
using Microsoft.Extensions.Logging;
using static System.Net.Mime.MediaTypeNames;
using Desktop.Model;
using Desktop.Model.Dictionaries;
using Microsoft.EntityFrameworkCore;
using Desktop.Storage;

namespace Desktop.Transfer
{
    public class ImportDictionaries
    {
        private StorageContext _context;
        private ILogger<ImportDictionaries> _logger;
        /// <summary>
        /// The single message used for every structural error raised inside Import, so all of them
        /// reach the caller under the same wrapping exception.
        /// </summary>
        private const string INVALID_DICTIONARYFILE_STRUCTURE = "Структура файла не соответствует ожидаемой";

        public ImportDictionaries(StorageContext context, ILogger<ImportDictionaries> logger)
        {
            (_context, _logger) = (context, logger);
        }

        /// <summary>
        /// Returns the saved session, or null when the second save reports no success.
        /// </summary>
        public async Task<UserSession> Import(string sourcePath)
        {
            if (sourcePath == null)
                throw new ArgumentNullException(nameof(sourcePath));

            // The session is tracked before parsing so each dictionary entry can reference it.
            // Nothing is written to storage until parsing completes.
            var session = new UserSession();
            _context.UserSessions.Add(session);
            try
            {
                XDocument doc;
                // Code page 1251 is the Windows Cyrillic encoding. The reader is closed as soon as
                // the document is loaded.
                using (var reader = new StreamReader(sourcePath, Encoding.GetEncoding(1251)))
                {
                    doc = XDocument.Load(reader);
                }

                // A missing root or a missing objects element is treated as a malformed file.
                var objects = doc.Root?.Element("objects");

                if (objects == null)
                {
                    throw new InvalidDataException(INVALID_DICTIONARYFILE_STRUCTURE);
                }

                foreach (var el in objects.Elements())
                {
                    if (el == null)
                    {
                        throw new InvalidDataException(INVALID_DICTIONARYFILE_STRUCTURE);
                    }

                    // Element names not matched below fall through the switch and are ignored
                    // without error.
                    switch (el.Name.LocalName)
                    {
                        case "VI_KOMISSIA":
                            {
                                var name = el.Element("NAMIK")?.Value.Trim();
                                var nameVP = el.Element("NAMIKVIN")?.Value.Trim();
                                var vrn = el.Element("VRN")?.Value.Trim();
                                var type = el.Element("VIDTVD")?.Value.Trim();
                                var commissionNum = el.Element("KOLMAN")?.Value.Trim();
                                var convNum = el.Element("NUMOKR")?.Value.Trim();
                                var convDistrictCity = el.Element("NAMOKR")?.Value.Trim();
                                var okrName = el.Element("OKR_NAMIK")?.Value.Trim();
                                var okrNameVP = el.Element("OKR_NAMIKVN")?.Value.Trim();
                                // Name and VRN are required for every commission; either one
                                // missing or empty rejects the whole file.
                                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(vrn))
                                {
                                    // For type "3", the name read from NAMIK is replaced by one
                                    // assembled from the mandate count, the district number and
                                    // the district name.
                                    if (type == "3")
                                    {
                                        byte count = 0;
                                        // A KOLMAN value that is not a whole number from 0 to 255
                                        // leaves count at 0, which adds no mandate wording.
                                        byte.TryParse(commissionNum, out count);

                                        (string districtNoun, string districtAdj) countSuffix = count switch
                                        {
                                            0 => (null, null)
                                            ,
                                            1 => ("одномандатного", "одномандатный"),
                                            _ => ($"{commissionNum} – мандатного", $"{commissionNum} – мандатный"),
                                        };

                                        // With KOLMAN "1", NUMOKR "5" and NAMOKR "Центральный" the
                                        // result is "Окружная избирательная комиссия
                                        // одномандатного избирательного округа № 5 Центральный
                                        // одномандатный избирательный округ". An empty NAMOKR
                                        // leaves off everything after the number.
                                        var nameBuilder = new StringBuilder();
                                        nameBuilder.Append("Окружная избирательная комиссия");
                                        if(!string.IsNullOrEmpty(countSuffix.districtNoun))
                                            nameBuilder.Append($" {countSuffix.districtNoun}");

                                        nameBuilder.Append(" избирательного округа");
                                        if (!string.IsNullOrEmpty(convNum))
                                            nameBuilder.Append($" № {convNum}");
                                        if (!string.IsNullOrEmpty(convDistrictCity))
                                        {
                                            nameBuilder.Append($" {convDistrictCity}");
                                            if (!string.IsNullOrEmpty(countSuffix.districtAdj))
                                                nameBuilder.Append($" {countSuffix.districtAdj}");
                                            nameBuilder.Append(" избирательный округ");
                                        }
                                        name = nameBuilder.ToString();
                                        // The accusative form is the same text with only the
                                        // leading phrase rewritten.
                                        nameVP = name.Replace(
                                            "Окружная избирательная комиссия"
                                            , "окружную избирательную комиссию"
                                        );
                                    }

                                    // The OKR_ names replace both computed names only when both
                                    // are present. With just one of them, the NAMIK-based pair is
                                    // kept.
                                    var usingOkrName = !string.IsNullOrEmpty(okrName) && !string.IsNullOrEmpty(okrNameVP);
                                    var commission = new Commission
                                    {
                                        UserSession = session,
                                        Vrn = vrn,
                                        Name = usingOkrName ? okrName : name,
                                        NameVP = usingOkrName ? okrNameVP : nameVP
                                    };

                                    _context.CommissionDictionary.Add(commission);
                                }
                                else
                                {
                                    throw new InvalidDataException(INVALID_DICTIONARYFILE_STRUCTURE);
                                }

                                break;
                            }
                        case "VI_VIBORYREFER":
                            {
                                var name = el.Element("NAMVIBOR")?.Value.Trim();
                                var shortName = el.Element("KORNM")?.Value.Trim();
                                var vrn = el.Element("VRN")?.Value.Trim();
                                var date = el.Element("DATGOL")?.Value.Trim();
                                // All three text fields are required, and DATGOL must match
                                // yyyy-MM-dd exactly, so a single-digit month or a trailing time
                                // part rejects the file.
                                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(shortName) &&
                                    !string.IsNullOrEmpty(vrn) &&
                                    DateTime.TryParseExact(date, "yyyy-MM-dd",
                                        new System.Globalization.CultureInfo("ru-RU"),
                                        System.Globalization.DateTimeStyles.None, out var dt))
                                {
                                    var campaign = new Campaign();
                                    campaign.UserSession = session;
                                    campaign.Vrn = vrn;
                                    campaign.Name = name;
                                    campaign.ShortName = shortName;
                                    // Only the calendar day is kept, and it is stored with the
                                    // time fixed at 12:00.
                                    campaign.Date = new DateTime(dt.Year, dt.Month, dt.Day, 12, 0, 0);
                                    _context.CampaignDictionary.Add(campaign);
                                }
                                else
                                {
                                    throw new InvalidDataException(INVALID_DICTIONARYFILE_STRUCTURE);
                                }

                                break;
                            }
                        case "VI_ATE_HISTORY":
                            {
                                var name = el.Element("NAMATE")?.Value.Trim();
                                var code = el.Element("SUBJCOD")?.Value.Trim();
                                // Both name and code are required for each subject entry.
                                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(code))
                                {
                                    var subject = new SubjectRF();
                                    subject.UserSession = session;
                                    subject.Name = name;
                                    subject.Code = code;
                                    _context.SubjectRFDictionary.Add(subject);
                                }
                                else
                                {
                                    throw new InvalidDataException(INVALID_DICTIONARYFILE_STRUCTURE);
                                }

                                break;
                            }
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged with its stack trace and rethrown as a generic exception
                // that carries the original as its inner exception, so the caller sees one message
                // for every cause.
                _logger.LogError($"Ошибка загрузки справочника:\nMessage = {e.Message}\nStackTrace = {e.StackTrace}");
                throw new Exception("Ошибка загрузки справочника", e);
            }

            // This first save assigns session.Id, which the campaign lookup below filters on.
            await _context.StorageSaveChangesAsync();

            // Picks one campaign of this session, or null when the file held none. No ordering is
            // applied to this query.
            session.CandidateCampaignId = _context.CampaignDictionary.FirstOrDefault(e => e.UserSessionId == session.Id)?.Id;

            return await _context.StorageSaveChangesAsync() ? session : null;
        }

        private string GetSuffix(int number)
        {
            if (0 < number % 10 && number % 10 <= 4)
            {
                if (number / 10 % 10 == 1)
                    return "и";

                if (number % 10 == 1)
                    return "о";
                
                return "х";
            }
            if (number % 100 == 40)
                return "о";
            
            return "и";
        }
    }
}
