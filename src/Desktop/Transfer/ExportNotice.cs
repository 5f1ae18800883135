/*
 * Builds an export package for one user session. It loads the session with its campaign,
 * commission, materials, images and customers, then creates a dated folder under the target path.
 * Into that folder it writes an optional decoded preview file and a ZIP archive. The archive holds
 * each exported material's files, a notice XML, and JSON dumps of the session and of its campaign,
 * commission and subject dictionaries. Export drives the whole flow and calls the private XML
 * builders and zip helpers in order. Files are zipped before the XML and JSON are built, because
 * zipping rewrites each image's Path to its name inside the archive.
 */
using Desktop.DTO;
using Desktop.Model;
using Desktop.Model.Abstract;
using Desktop.Storage;
using Desktop.Utilities.Model.Exceptions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Desktop.Transfer
{
    public class ExportNotice
    {
        /// <summary>
        /// The same context serves the untracked load of the session, the dictionary queries, and
        /// the tracked update of ArchiveDate that is saved at the end of Export.
        /// </summary>
        private StorageContext _context;
        private ILogger<ExportNotice> _logger;
        /// <summary>
        /// Read only for the "Version" key, which is copied into the session's SpoVersion before
        /// the session is serialized.
        /// </summary>
        private IConfiguration _configuration;

        /// <summary>
        /// Идеальная пуля, выдергивающая + подгружая все нужные для выгрузки данные
        /// </summary>
        /// <param name="context"></param>
        /// <param name="logger"></param>
        /// <param name="configuration"></param>
        public ExportNotice(StorageContext context, ILogger<ExportNotice> logger, IConfiguration configuration)
        {
            // The constructor only stores the dependencies; nothing is loaded or written until
            // Export runs.
            _context = context;
            _logger = logger;
            _configuration = configuration;
        }

        /// <summary>
        /// Replaced on every Export call and null until the first one, so after an export callers
        /// can read the folder and file paths that were used.
        /// </summary>
        internal FileNames FileNames { get; private set; }

        /// <summary>
        /// Общая логика выгрузки. Подгружает и помечает в базе выгруженным указанный инфоблок + его сессию
        /// </summary>
        /// <param name="notice">Инфоблок для архивации</param>
        /// <param name="targetPath">Targetpath: rootPath варианта архивации (или папка, в которой появится директория с датой и идентификатором инфоблока)</param>
        /// <returns></returns>
        public async Task Export(Guid userSessionId, string targetPath, NoticeInfo notice, ExportNoticeOptions? options = null, bool noCompressZipEntries = false)
        {
            // A null level means each entry gets ZipArchive's default compression; the flag can
            // only switch entries to being stored uncompressed.
            var compressionLevel = noCompressZipEntries ? CompressionLevel.NoCompression : (CompressionLevel?)null;

            var archiveDate = options?.ExportDate ?? DateTime.Now;
            // The stamp is year, month and day, a literal T, then hours, minutes and seconds with
            // no separators; it starts the folder name and is also passed to FileNames.
            var currentDate = archiveDate.ToString("yyyyMMddTHHmmss");

            // 1) Магичеcкий подгруз + помечаем как выгруженное
            var userSession =
                _context.UserSessions
                    .AsQueryable()
                    .AsNoTracking()
                    .Include(e => e.CandidateCampaign)
                    .Include(e => e.CandidateCommission)
                    .Include(e => e.Materials)
                        .ThenInclude(e => e.Images)
                    .Include(e => e.Materials)
                        .ThenInclude(e => e.MaterialShape)
                    .Include(e => e.Materials)
                        .ThenInclude(e => e.MaterialType)
                    .Include(e => e.Materials)
                        .ThenInclude(e => e.MaterialSubtype)
                    .Include(e => e.Materials)
                        .ThenInclude(e => e.ProducerRegion)
                    .Include(e => e.Materials)
                        .ThenInclude(e => e.ProducerType)
                    .Include(e => e.Materials)
                        .ThenInclude(e => e.Customers.OrderBy(c => c.OrderNumber))
                    .Include(e => e.Materials)
                        .ThenInclude(e => e.Customers)
                            .ThenInclude(e => e.Type)
                    .Include(e => e.Materials)
                        .ThenInclude(e => e.Customers)
                            .ThenInclude(e => e.Region)
                    .FirstOrDefault(us => us.Id == userSessionId);
            // The session was loaded with AsNoTracking, so later edits to this object
            // (ArchiveDate, image paths, the Materials set) are not saved through it. Customers
            // arrive ordered by OrderNumber because of the ordered include.
            if (userSession == null)
            {
                // A missing session surfaces as NullReferenceException carrying the id, before any
                // folder or file is created.
                throw new NullReferenceException($"Сессия с идентификатором {userSessionId} не найдена");
            }
            // Set on the untracked copy so that the XML's create_datetime and the serialized
            // session carry the same archive date.
            userSession.ArchiveDate = archiveDate;

            // 2) Создаем папку под будущий ZIP, если её нет
            var campaignName = userSession.CandidateCampaign?.ShortName ?? userSession.CandidateCampaign?.Name;
            // Quotes are removed from the participant, which is then trimmed. If the campaign is
            // null, its name and date render empty, which leaves the literal "()" in the folder
            // name.
            var dir = $"{currentDate} {campaignName} ({userSession.CandidateCampaign?.Date:dd-MM-yyyy}) {userSession.Participant?.Replace("\"", "")?.Trim()}";

            FileNames = new FileNames(targetPath, dir, currentDate);

            if (!Directory.Exists(FileNames.RootFull))
            {
                try
                {
                    Directory.CreateDirectory(FileNames.RootFull);
                }
                catch (IOException e)
                {
                    // Only IOException is wrapped in DesktopIOException; other failures, such as a
                    // denied permission, propagate unchanged.
                    throw new DesktopIOException(e.Message, e);
                }
            }

            // 3) Заливаем preview в директорию со временем
            if (!string.IsNullOrEmpty(notice.Content))
            {
                // Content is expected to be base64: invalid text throws FormatException after the
                // folder exists but before the archive is created. Null or empty content writes no
                // preview.
                await File.WriteAllBytesAsync(FileNames.Notice, Convert.FromBase64String(notice.Content));
            }

            // 4) Создаем ZIP на диске
            using var zipStream = new FileStream(FileNames.Archive, FileMode.CreateNew);
            // CreateNew makes the export fail with IOException if a file already exists at
            // FileNames.Archive. The archive is opened with leaveOpen true, so disposing it at the
            // end of this block writes the central directory, and the file stream closes when the
            // method returns. Entry names use Settings.ZipEncoding.
            using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Create, true, Settings.ZipEncoding))
            {
                // IsValid must equal true, so materials where it is false or null are dropped. The
                // sequence stays lazy and sorted by the stored OrderNumber.
                IEnumerable<Model.Material> materials =
                    userSession.Materials
                        .Where(m => m.IsValid == true)
                        .OrderBy(x => x.OrderNumber);

                if (options?.ExcludedMaterials != null)
                {
                    // Remaining materials are renumbered from 1. For example, valid materials
                    // numbered 1, 2 and 3, with the second excluded, become 1 and 2. Renumbering
                    // runs before AdditionalFilter, so materials that the hook drops leave gaps,
                    // and GetNum is applied to these numbers in the XML. The Select mutates the
                    // entities on every enumeration, but because the order is preserved each pass
                    // assigns the same numbers.
                    materials =
                        materials
                            .Where(x => !options.ExcludedMaterials.Contains(x.Id))
                            .Select((x, index) =>
                        {
                            x.OrderNumber = index + 1;
                            return x;
                        });
                }

                // toExport is never materialized. Count, the foreach, BuildNoticeXml and ToHashSet
                // each re-run the whole chain, calling AdditionalFilter again every time.
                var toExport =
                    materials
                        .Where(m => AdditionalFilter(m));

                _logger.LogInformation("Materials to export: {@FilesCount}", toExport.Count());

                // files of each material to zip
                foreach (var material in toExport)
                {
                    // Small and Media files go to the archive root, Big and BigMedia files to
                    // BigFiles, and payments and agreements to their own folders; images of any
                    // other type are not written. Each call also rewrites the image's Path to its
                    // entry name.
                    ZipFilesFromPaths(archive, material.Images.Where(e => e.Type == DigitalImageType.Small), null, compressionLevel);
                    ZipFilesFromPaths(archive, material.Images.Where(e => e.Type == DigitalImageType.Media), null, compressionLevel);
                    ZipFilesFromPaths(archive, material.Images.Where(e => e.Type == DigitalImageType.Big), "BigFiles", compressionLevel);
                    ZipFilesFromPaths(archive, material.Images.Where(e => e.Type == DigitalImageType.BigMedia), "BigFiles", compressionLevel);
                    ZipFilesFromPaths(archive, material.Images.Where(e => e.Type == DigitalImageType.Payment), "PaymentFiles", compressionLevel);
                    ZipFilesFromPaths(archive, material.Images.Where(e => e.Type == DigitalImageType.Agreement), "AgreementFiles", compressionLevel);
                }

                // Built after zipping, so the image paths in the XML are entry names inside the
                // archive rather than locations under Settings.RootDir.
                var noticeXml = BuildNoticeXml(userSession, toExport);

                // notice.xml
                ZipFileFromString(archive, noticeXml, FileNames.ArchiveNotice, compressionLevel);

                // Replacing the collection makes the serialized session contain only the exported
                // materials, with their renumbered OrderNumber values and rewritten image paths.
                userSession.Materials = toExport.ToHashSet();
                userSession.SpoVersion = _configuration["Version"];

                // Почему её сериализуем, а остальную базу нет? Потому что есть вложенные объекты
                var userSessionSerialized = JsonConvert.SerializeObject(userSession);
                // Each dictionary is filtered by the session id and serialized as an array, which
                // is empty when there are no rows.
                var campaignsSerialized = JsonConvert.SerializeObject(_context.CampaignDictionary.Where(c => c.UserSessionId == userSessionId).ToArray());
                var commissionsSerialized = JsonConvert.SerializeObject(_context.CommissionDictionary.Where(c => c.UserSessionId == userSessionId).ToArray());
                var subjectRFsSerialized = JsonConvert.SerializeObject(_context.SubjectRFDictionary.Where(c => c.UserSessionId == userSessionId).ToArray());

                ZipFileFromString(archive, userSessionSerialized, FileNames.ArchiveUserSession, compressionLevel);
                ZipFileFromString(archive, campaignsSerialized, FileNames.ArchiveCampaigns, compressionLevel);
                ZipFileFromString(archive, commissionsSerialized, FileNames.ArchiveCommissions, compressionLevel);
                ZipFileFromString(archive, subjectRFsSerialized, FileNames.ArchiveSubjectsRF, compressionLevel);

                // Find returns a tracked entity, so the ArchiveDate set here is what the following
                // save writes. Edits made to the untracked graph are not part of this entity.
                var us = _context.UserSessions.Find(userSession.Id);
                us.ArchiveDate = archiveDate;

                // Runs while the archive is still open, after every entry has been written.
                await _context.StorageSaveChangesAsync();
            }
        }

        /// <summary>
        /// Фильтр экспортируемых материалов. Чтоб переопределяли вглубоких наследованиях
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        protected virtual bool AdditionalFilter(Model.Material m) => true;

        /// <summary>
        /// Доп информация для notice.checked атрибута. Чтоб переопределяли в глубоких наследованиях.
        /// </summary>
        /// <returns></returns>
        protected virtual XAttribute? CreateCheckedAttribute() => null;

        /// <summary>
        /// Подготовленные файлы нумеруются порядковыми номерами, но при этом мы можем выгружать выборочные материалы
        /// </summary>
        /// <param name="orderNumber"></param>
        /// <returns></returns>
        protected virtual int GetNum(int orderNumber) => orderNumber;

        /// <summary>
        /// Root attributes come from the session, and materials appear in the order the passed
        /// sequence yields them. LINQ to XML ignores null content, so a null from
        /// CreateCheckedAttribute or CreateElementIfNotNull omits that attribute or element
        /// entirely.
        /// </summary>
        private string BuildNoticeXml(UserSession userSession, IEnumerable<Model.Material> materials)
        {
            // The bool is_agent attribute is written as true or false. create_datetime ends with
            // the local UTC offset from zzz, such as +03:00.
            var doc = new XDocument(
                new XElement("notice",
                    new XAttribute("id", userSession.Id),
                    new XAttribute("campaign_name", userSession.CandidateCampaign?.Name ?? ""),
                    new XAttribute("campaign_date", userSession.CandidateCampaign?.Date.ToString("yyyy-MM-dd") ?? ""),
                    new XAttribute("campaign_id", userSession.CandidateCampaign?.Vrn ?? ""),
                    new XAttribute("comission_name", userSession.CandidateCommission?.Name ?? ""),
                    new XAttribute("comission_id", userSession.CandidateCommission?.Vrn ?? ""),
                    new XAttribute("participant", userSession.Participant ?? ""),
                    new XAttribute("is_agent", userSession.IsAgent ?? false),
                    new XAttribute("position", userSession.Position ?? ""),
                    new XAttribute("submit_name", userSession.SubmitName ?? ""),
                    CreateCheckedAttribute(),
                    new XAttribute("create_datetime", (userSession.ArchiveDate ?? DateTime.Now).ToString("yyyy-MM-dd'T'HH:mm:sszzz")),
                    new XElement("materials_list", materials.Select(x =>
                    {
                        // material_number is always present because GetNum returns an int.
                        // images_list is always emitted, even when empty. The payment, agreement
                        // and customer lists are dropped only when the material has no images or
                        // no customers at all. If a material has images but no payments, an empty
                        // payments_list is written, because CreateImageElements then returns an
                        // empty sequence rather than null.
                        return new XElement(
                                "material",
                                CreateElementIfNotNull("material_number", GetNum(x.OrderNumber)),
                                CreateElementIfNotNull("description", x.Description),
                                CreateElementIfNotNull("shape_id", x.MaterialShape?.Code),
                                CreateElementIfNotNull("shape_name", x.MaterialShape?.Name),
                                CreateElementIfNotNull("type_id", x.MaterialType?.Code),
                                CreateElementIfNotNull("type_name", x.MaterialType?.Name),
                                CreateElementIfNotNull("subtype_id", x.MaterialSubtype?.Code),
                                CreateElementIfNotNull("subtype_name", x.MaterialSubtype?.Name),
                                CreateElementIfNotNull("producer_type_id", x.ProducerType?.Code),
                                CreateElementIfNotNull("producer_type_name", x.ProducerType?.Name),
                                CreateElementIfNotNull("self_made", x.ManufacturedOnOwnEquipment),
                                CreateElementIfNotNull("producer_name", x.ProducerName),
                                CreateElementIfNotNull("producer_last_name", x.ProducerLastName),
                                CreateElementIfNotNull("producer_middle_name", x.ProducerMiddleName),
                                CreateElementIfNotNull("producer_address", x.ProducerAddress),
                                CreateElementIfNotNull("region", x.ProducerRegion?.Code),
                                CreateElementIfNotNull("producer_inn", x.ProducerInn),
                                CreateElementIfNotNull("contract_number", x.NumberContract),
                                CreateElementIfNotNull("contract_date", x.DateContract?.ToString("yyyy-MM-dd")),
                                CreateElementIfNotNull("release_date", x.ReleaseDate?.ToString("yyyy-MM-dd")),
                                CreateElementIfNotNull("edition", x.Edition),
                                CreateElementIfNotNull("payment_date", x.PaymentDate?.ToString("yyyy-MM-dd")),
                                CreateElementIfNotNull("price", x.Price),
                                CreateElementIfNotNull("bill_number", x.BillNumber),
                                CreateElementIfNotNull("paid_from_fund", x.PaidFromFund),
                                CreateElementIfNotNull("is_agent", x.IsAgent),
                                CreateElementIfNotNull("approved", x.Approved),
                                new XElement("images_list",
                                    CreateImageElements("image", x.Images, DigitalImageType.Small),
                                    CreateImageElements("image", x.Images, DigitalImageType.Big),
                                    CreateImageElements("image", x.Images, DigitalImageType.Media),
                                    CreateImageElements("image", x.Images, DigitalImageType.BigMedia)
                                ),
                                CreateElementIfNotNull("payments_list", CreateImageElements("payment", x.Images, DigitalImageType.Payment)),
                                CreateElementIfNotNull("agreements_list", CreateImageElements("agreement", x.Images, DigitalImageType.Agreement)),
                                CreateElementIfNotNull("customers_list", CreateCustomerElements(x.Customers))
                            ); }))
                )
            );

            // XDocument.ToString produces indented XML without an XML declaration.
            return doc.ToString();
        }

        /// <summary>
        /// For a non-nullable value type such as int or bool, the null check is never true, so an
        /// element is always produced. For strings and nullable types, a null value drops the
        /// element; for example, a null ProducerInn means no producer_inn element.
        /// </summary>
        private static XElement? CreateElementIfNotNull<T>(string name, T? value) => value == null ? null : new XElement(name, value);
        private IEnumerable<XElement>? CreateImageElements(string tagname, IEnumerable<DigitalImage>? images, DigitalImageType type)
        {
            // Returns null only when the material has no images of any type; otherwise it returns
            // the type-filtered sequence, which may be empty.
            if (images == null || images.Count() == 0)
            {
                return null;
            }

            // is_large becomes true for Big and BigMedia and false for Small and Media. It stays
            // null for Payment and Agreement, which removes is_large from those elements.
            bool? areBigFiles = null;
            switch (type)
            {
                case DigitalImageType.Small:
                case DigitalImageType.Media:
                    areBigFiles = false;
                    break;

                case DigitalImageType.Big:
                case DigitalImageType.BigMedia:
                    areBigFiles = true;
                    break;

                // Платёжки и макеты всегда маленькие
                case DigitalImageType.Payment:
                case DigitalImageType.Agreement:
                    break;
            }

            return images
                    .Where(i => i.Type == type)
                    .Select((x) =>
                    {
                        // Child names are built from tagname, so "image" yields image_number and
                        // image_name, and "payment" yields payment_number. path holds whatever
                        // Path the image has at call time, which after zipping is the entry name.
                        return new XElement(tagname,
                                CreateElementIfNotNull(tagname + "_number", x.OrderNumber),
                                CreateElementIfNotNull(tagname + "_name", x.Name),
                                CreateElementIfNotNull("is_large", areBigFiles),
                                CreateElementIfNotNull("path", x.Path)
                            );
                    });
        }

        private IEnumerable<XElement>? CreateCustomerElements(IEnumerable<Customer>? customers)
        {
            // Same null-versus-empty rule as for images; customers keep the order in which they
            // were loaded.
            if (customers == null || customers.Count() == 0)
            {
                return null;
            }

            return customers
                    .Select((c) =>
                    {
                        return new XElement("customer",
                                CreateElementIfNotNull("name", c.Name),
                                CreateElementIfNotNull("order_number", c.OrderNumber),
                                CreateElementIfNotNull("address", c.Address),
                                CreateElementIfNotNull("type_id", c.Type?.Code),
                                CreateElementIfNotNull("type_name", c.Type?.Name),
                                CreateElementIfNotNull("region", c.Region?.Code));
                    });
        }

        private void ZipFilesFromPaths(ZipArchive archive, IEnumerable<DigitalImage> images, string? root = null, CompressionLevel? compressionLevel = null)
        {
            foreach (var image in images)
            {
                var internalPath = image.Path;
                var fileName = Path.GetFileName(image.Path);
                // Only the file name of the stored path is kept, so a stored a/b/scan.jpg with
                // root BigFiles becomes BigFiles/scan.jpg, joined with the platform's separator.
                var newPath = root == null ? fileName : Path.Combine(root, fileName);

                // A null level means the archive's default compression is used for the entry.
                var entry = compressionLevel == null ? archive.CreateEntry(newPath) : archive.CreateEntry(newPath, compressionLevel.Value);
                lock (entry)
                {
                    // The source file is read from Settings.RootDir combined with the image's
                    // stored relative path.
                    using var fileStream = File.OpenRead(Path.Combine(Settings.RootDir, internalPath));
                    using var entryStream = entry.Open();
                    fileStream.CopyTo(entryStream);
                    // Path is rewritten only after the copy completes. If opening the source
                    // throws, the entry already exists in the archive and the image keeps its old
                    // path.
                    image.Path = newPath;
                }
            }
        }

        private void ZipFileFromBytes(ZipArchive archive, byte[] byteFile, string fullName, CompressionLevel? compressionLevel = null)
        {
            // Writes the whole byte array as a single entry, with the same compression rule as the
            // other helpers.
            var entry = compressionLevel == null ? archive.CreateEntry(fullName) : archive.CreateEntry(fullName, compressionLevel.Value);
            lock (entry)
            {
                using var entryStream = entry.Open();
                entryStream.Write(byteFile, 0, byteFile.Length);
            }
        }

        private void ZipFileFromString(ZipArchive archive, string text, string fullName, CompressionLevel? compressionLevel = null)
        {
            var entry = compressionLevel == null ? archive.CreateEntry(fullName) : archive.CreateEntry(fullName, compressionLevel.Value);
            lock (entry)
            {
                using var entryStream = entry.Open();
                // A StreamWriter built without an encoding writes UTF-8 with no byte order mark.
                // It is disposed before the entry stream, which flushes the text into the entry.
                using var streamWriter = new StreamWriter(entryStream);
                streamWriter.Write(text);
            }
        }
    }
}
