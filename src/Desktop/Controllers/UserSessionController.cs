/*
 * Exposes HTTP endpoints that list, read, create, copy, edit and delete user sessions together
 * with their materials, image files and customers, and keeps the files under Settings.RootDir in
 * step with the database rows. Create and Copy clone the campaign, commission and subject-RF
 * dictionary rows of a source session under new ids. They save once, then point the session at the
 * cloned rows and save again. The save endpoints load tracked entities with their children and let
 * the private Set*Properties helpers copy DTO values onto them, removing children the DTO lacks
 * and adding ones with unknown ids. Deletions drop rows before files, and only log file-system
 * errors.
 */
using Desktop.DTO;
using Desktop.Storage;
using Desktop.Model;
using Desktop.Model.Abstract;
using Desktop.Model.Dictionaries;
using Desktop.Utilities;
using System.Data;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Linq.Expressions;

namespace Desktop.Controllers
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class UserSessionController : ControllerBase
    {
        /// <summary>
        /// Shared by every endpoint; tracked entities changed here persist only when one of the
        /// save calls runs afterwards.
        /// </summary>
        private readonly StorageContext _context;
        private readonly ILogger _logger;

        public UserSessionController(StorageContext context, ILogger<UserSessionController> logger)
        {
            _context = context;
            _logger = logger;
        }

        /// <summary>
        /// Получает список сохраненных сеансов для перехода к ним
        /// </summary>
        /// <returns>Список корневых папок сеансов</returns>
        [HttpGet]
        public async Task<IEnumerable<UserSessionDTO>> FetchUserSessions()
        {
            // A session with no ArchiveDate sorts as DateTime.MaxValue, so under descending order
            // every non-archived session comes before any archived one. Archived sessions follow,
            // latest archive date first, and ties fall back to the newest Created.
            var result = await _context.UserSessions.OrderByDescending(x => x.ArchiveDate ?? DateTime.MaxValue).ThenByDescending(x => x.Created).Select(e => new UserSessionDTO(e)).ToListAsync();

            return result;
        }

        /// <summary>
        /// Получает сессию
        /// </summary>
        /// <returns>Запрашиваемый сеанс</returns>
        [HttpGet]
        public async Task<UserSessionDTO> GetUserSession(Guid id)
        {
            // Materials are included twice so that both Images and Customers load, and the
            // customers of each material arrive sorted by OrderNumber.
            var entity = await _context.UserSessions
                .Include(e => e.Materials).ThenInclude(e => e.Images)
                .Include(e => e.Materials).ThenInclude(e => e.Customers.OrderBy(c => c.OrderNumber))
                .FirstOrDefaultAsync(e => e.Id == id);

            // An unknown id surfaces as a plain Exception, not as a not-found result.
            if (entity == null) { throw new Exception($"Ошибка получения данных сеанса. Не найден сеанс(id={id})"); }

            return new UserSessionDTO(entity, 2);
        }

        /// <summary>
        /// Создает новую рабочую папку и возвращает этот сеанс
        /// </summary>
        /// <returns>Новый сеанс</returns>
        [HttpPost]
        public async Task<UserSessionDTO> Create([FromQuery] Guid campaignId)
        {
            // Find returns an already tracked entity if present, otherwise it queries the store.
            var campaign = _context.CampaignDictionary.Find(campaignId);

            if (campaign == null)
            {
                throw new Exception($"Кампания с id {campaignId} не найдена");
            }

            // The campaign's owning session is the source whose dictionaries are cloned; the new
            // session starts with no materials.
            var id = campaign.UserSessionId;
            var newSession = new UserSession
            {
                Id = Guid.NewGuid()
            };

            // AsNoTracking gives detached objects, so giving them new ids and adding them inserts
            // copies instead of changing the source rows.
            var newCampaigns = _context.CampaignDictionary.AsNoTracking().Where(c => c.UserSessionId == id).ToList();
            var newCommissions = _context.CommissionDictionary.AsNoTracking().Where(c => c.UserSessionId == id).ToList();
            var newSubjectRFs = _context.SubjectRFDictionary.AsNoTracking().Where(c => c.UserSessionId == id).ToList();

            // The loop below mutates this same object, so after it runs newCampaign.Id already
            // holds the new id used on the session.
            var newCampaign = newCampaigns.First(x => x.Id == campaignId);

            newCampaigns.ForEach(c =>
                {
                    c.Id = Guid.NewGuid();
                    c.UserSessionId = newSession.Id;
                });

            newCommissions.ForEach(c =>
                {
                    c.Id = Guid.NewGuid();
                    c.UserSessionId = newSession.Id;
                });

            newSubjectRFs.ForEach(c =>
                {
                    c.Id = Guid.NewGuid();
                    c.UserSessionId = newSession.Id;
                });

            await Task.WhenAll(_context.AddRangeAsync(newCampaigns), _context.AddRangeAsync(newCommissions), _context.AddRangeAsync(newSubjectRFs));
            await _context.AddAsync(newSession);
            // The session and the cloned dictionary rows are saved first; the link to the cloned
            // campaign is set only afterwards and written by the second save.
            await _context.StorageSaveChangesAsync();
            newSession.CandidateCampaignId = newCampaign.Id;
            await _context.StorageSaveChangesAsync();

            return new UserSessionDTO(newSession);
        }

        /// <summary>
        /// Создает копию рабочей папки и возвращает сеанс новой папки
        /// </summary>
        /// <param name="id">id сеанса, который нужно скопировать</param>
        /// <returns>Новый сеанс</returns>
        [HttpPost]
        public async Task<UserSessionDTO> Copy(Guid id)
        {
            // The whole graph is loaded detached, so new ids on the session, materials, images and
            // customers turn it into a full copy when added.
            var userSession = await _context.UserSessions
                .Include(e => e.Materials).ThenInclude(e => e.Images)
                .Include(e => e.Materials).ThenInclude(e => e.Customers)
                .AsNoTracking()
                .FirstOrDefaultAsync(us => us.Id == id);

            if (userSession == null)
            {
                throw new Exception($"Сессия {id} не найдена");
            }

            // The old DataPath is kept before the Id changes; the image loop replaces it inside
            // each file name with userSession.DataPath read after the new Id is set.
            var dataPath = userSession.DataPath;
            var regionMapping = new Dictionary<Guid, Guid>();

            userSession.Id = Guid.NewGuid();
            // The copy is always active, even when the source session was archived.
            userSession.ArchiveDate = null;
            // Holds each new customer id and its remapped region; regions are cleared for the
            // first save and restored from here before the second.
            var customerRegions = new Dictionary<Guid, Guid?>();

            var newCampaigns = _context.CampaignDictionary.AsNoTracking().Where(c => c.UserSessionId == id).ToList();
            var newCommissions = _context.CommissionDictionary.AsNoTracking().Where(c => c.UserSessionId == id).ToList();
            var newSubjectRFs = _context.SubjectRFDictionary.AsNoTracking().Where(c => c.UserSessionId == id).ToList();

            // First throws when the source session's campaign id is null or not among its
            // campaigns, while the commission and the participant region may be absent and stay
            // null.
            var newCampaign = newCampaigns.First(x => x.Id == userSession.CandidateCampaignId);
            var newCommission = newCommissions.FirstOrDefault(x => x.Id == userSession.CandidateCommissionId);
            var newSubjectRF = newSubjectRFs.FirstOrDefault(x => x.Id == userSession.ParticipantRegionId);


            newCampaigns.ForEach(c =>
            {
                c.Id = Guid.NewGuid();
                c.UserSessionId = userSession.Id;
            });

            newCommissions.ForEach(c =>
            {
                c.Id = Guid.NewGuid();
                c.UserSessionId = userSession.Id;
            });

            newSubjectRFs.ForEach(c =>
            {
                // The assignment returns the new id, so the map records old id to new id; for
                // example, region A renamed to B gives regionMapping[A] = B for the producer and
                // customer lookups below.
                regionMapping.Add(c.Id, c.Id = Guid.NewGuid());
                c.UserSessionId = userSession.Id;
            });

            // The session is first inserted without these links; they are set to the cloned rows
            // after the first save.
            userSession.CandidateCampaignId = null;
            userSession.CandidateCommissionId = null;
            userSession.ParticipantRegionId = null;

            foreach (var material in userSession.Materials)
            {
                material.Id = Guid.NewGuid();
                material.UserSessionId = userSession.Id;
                
                if (material.ProducerRegionId.HasValue)
                {
                    // The indexer throws KeyNotFoundException if the producer region is not one of
                    // the source session's regions.
                    material.ProducerRegionId = regionMapping[material.ProducerRegionId.Value];
                }

                foreach (var image in material.Images)
                {
                    image.Id = Guid.NewGuid();
                    image.MaterialId = material.Id;
                    // Stored image paths are relative to RootDir, so the source file is rebuilt as
                    // an absolute path.
                    var sourceFilename = Path.Combine(Settings.RootDir, image.Path);
                    var destinationFilename = sourceFilename.Replace(dataPath, userSession.DataPath);
                    var destinationPath = Path.GetDirectoryName(destinationFilename);

                    if (!Directory.Exists(destinationPath))
                    {
                        Directory.CreateDirectory(destinationPath);
                    }

                    // File.Copy throws when the destination already exists, which stops the copy
                    // before anything is saved.
                    System.IO.File.Copy(sourceFilename, destinationFilename);
                    // Stores the path relative to RootDir again; for example,
                    // RootDir\S\small\a.png becomes S\small\a.png after the root prefix and
                    // leading backslashes are removed.
                    image.Path = destinationFilename.Replace(Settings.RootDir, string.Empty).Trim('\\');
                }

                foreach (var customer in material.Customers)
                {
                    customer.Id = Guid.NewGuid();
                    // A null region stays null; otherwise the old region id is mapped to its
                    // clone, then cleared until after the first save.
                    customerRegions.Add(customer.Id, customer.RegionId.HasValue ? regionMapping[customer.RegionId.Value] : null);
                    customer.RegionId = null;
                }
            }

            await Task.WhenAll(_context.AddRangeAsync(newCampaigns), _context.AddRangeAsync(newCommissions),
                _context.AddRangeAsync(newSubjectRFs));
            await _context.AddAsync(userSession);
            await _context.StorageSaveChangesAsync();

            // The ids read here are the new ones, because these variables point at the objects
            // whose ids the loops replaced.
            userSession.CandidateCampaignId = newCampaign.Id;
            userSession.CandidateCommissionId = newCommission?.Id;
            userSession.ParticipantRegionId = newSubjectRF?.Id;
            
            foreach (var material in userSession.Materials)
            {
                foreach (var customer in material.Customers)
                {
                    // Restores every customer's remapped region recorded before the first save.
                    customer.RegionId = customerRegions[customer.Id];
                }
            }

            await _context.StorageSaveChangesAsync();

            return new UserSessionDTO(userSession, 2);
        }

        /// <summary>
        /// Изменяет информацию о сеансе
        /// </summary>
        /// <param name="userSessionDTO">Объект даннных DTO, содержит новые данные для сеанса</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<bool> SaveUserSession([FromBody] UserSessionDTO userSessionDTO)
        {
            // Loaded with tracking so that changes made by the helpers are written by the final
            // save.
            var userSession = _context.UserSessions
                .Include(e => e.Materials).ThenInclude(e => e.Images)
                .Include(e => e.Materials).ThenInclude(e => e.Customers)
                .FirstOrDefault(us => us.Id == userSessionDTO.Id);

            if (userSession == null)
            {
                throw new Exception($"Ошибка сохранения данных сеанса. Не найден сеанс(id={userSessionDTO.Id})");
            }

            SetUserSessionProperties(userSession, userSessionDTO);

            // Materials missing from the DTO are deleted; a null Materials list in the DTO deletes
            // every material of the session.
            foreach (var material in userSession.Materials)
            {
                var materialDTO = userSessionDTO.Materials?.FirstOrDefault(m => m.Id == material.Id);

                if (materialDTO == null)
                {
                    _context.Materials.Remove(material);
                }
                else
                {
                    SetMaterialProperties(material, materialDTO);
                }
            }

            // Only DTO materials whose id matches none of the session's materials are created
            // here; matching ones were already updated by the loop above.
            foreach (var materialDTO in userSessionDTO.Materials ?? Enumerable.Empty<MaterialDTO>())
            {
                var material = userSession.Materials.FirstOrDefault(m => m.Id == materialDTO.Id);

                // Если агитматериал не найден - добавляем его
                if (material == null)
                {
                    material = new Material();
                    SetMaterialProperties(material, materialDTO);
                    userSession.Materials.Add(material);
                }
            }

            return await SaveChangesAsync();
        }

        [HttpPost]
        public async Task<Guid?> SaveMaterial([FromBody] MaterialDTO materialDTO)
        {
            // Acts as an upsert: an id that matches no stored material creates a new one, added to
            // the context before its properties and files are set.
            var material = _context.Materials
                .Include(x => x.Images)
                .Include(x => x.Customers)
                .FirstOrDefault(x => x.Id == materialDTO.Id);

            if (material == null)
            {
                material = new Material();
                _context.Materials.Add(material);
            }

            SetMaterialProperties(material, materialDTO);

            // The wrapper either returns true or rethrows, so a failed save ends in an exception
            // rather than a null id.
            return await SaveChangesAsync() ? material.Id : null;
        }

        [HttpPost]
        public async Task<Guid?> SaveDeclinedMaterialInfo([FromBody] DeclinedMaterialInfoDTO declinedMaterialInfoDTO)
        {
            var material = _context.Materials
                .Include(x => x.Images)
                .FirstOrDefault(x => x.Id == declinedMaterialInfoDTO.MaterialId);


            if (material == null)
            {
                // A missing material is reported with NullReferenceException; only the two
                // declined-info fields change on a found one.
                throw new NullReferenceException("Указанный агитационный материал не найден");
            }

            material.DeclinedDataAndAppsInfo = declinedMaterialInfoDTO.DeclinedDataAndAppsInfo;
            material.DeclinedLegalRequirementsInfo = declinedMaterialInfoDTO.DeclinedLegalRequirementsInfo;

            return await SaveChangesAsync() ? material.Id : null;
        }

        /// <summary>
        /// Открывает файл в приложении по умолчанию
        /// </summary>
        /// <param name="fileInfo">Сведения о файле в папке материалов</param>
        /// <returns>Удалось ли открыть</returns>
        [HttpPost]
        [Obsolete]
        public async Task<bool> ShellExecuteFile([FromBody] FileInfoDTO fileInfo)
        {
            // Resolves the requested path under the root, or null when it would escape the root.
            var path = GetPathInsideRootDir(fileInfo.Path);

            if (!System.IO.File.Exists(path))
            {
                // When the given path has no file, the stored path of the image with the given id
                // is tried instead.
                var image = await _context.DigitalImages.FindAsync(fileInfo.Id);

                path = GetPathInsideRootDir(image?.Path);
            }

            if (System.IO.File.Exists(path))
            {
                // UseShellExecute opens the file with the application associated to it on the
                // machine running this service.
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });

                return true;
            }

            return false;
        }

        /// <summary>
        /// Удаляет рабочую папку
        /// </summary>
        /// <param name="id">Id сеанса для удаления</param>
        /// <returns>Успешно ли удалилась</returns>
        [HttpDelete]
        public async Task<bool> DeleteUserSession(Guid id)
        {
            var session = _context.UserSessions.Find(id);

            if (session != null)
            {
                // Uses the context save directly, so a database error propagates without the
                // logging wrapper.
                _context.UserSessions.Remove(session);
                await _context.SaveChangesAsync();

                try
                {
                    // The folder named after the session id under RootDir is removed with its
                    // contents; a failure is logged and the call still returns true.
                    Directory.Delete(Path.Combine(Settings.RootDir, session.Id.ToString()), true);
                }
                catch (Exception ex)
                {
                    _logger.LogError($"DeleteUserSession: Message = {ex.Message}", DateTime.UtcNow.ToLongTimeString());
                    _logger.LogError($"DeleteUserSession: StackTrace = {ex.StackTrace}", DateTime.UtcNow.ToLongTimeString());
                }

                return true;
            }

            return false;
        }

        [HttpDelete]
        public async Task<bool> DeleteMaterial(Guid id)
        {
            var material = _context.Materials.Include(m => m.Images).FirstOrDefault(m => m.Id == id);

            if (material != null)
            {
                // Images are kept in a local so their files can be deleted after the rows are
                // gone.
                var files = material.Images;

                _context.Materials.Remove(material);
                // Files are deleted only after this save; if it throws, the method exits and
                // leaves the files in place.
                await _context.SaveChangesAsync();

                foreach (var file in files)
                {
                    DeleteImageFileFromFileSystem(file);
                }

                return true;
            }

            return false;
        }

        [HttpDelete]
        public async Task<bool> DeleteFile(Guid id)
        {
            var images = _context.DigitalImages;
            var image = await images.FirstOrDefaultAsync(o => o.Id == id);

            if (image != null)
            {
                images.Remove(image);

                // The row is removed first and the file afterwards, so a failing save keeps the
                // file.
                var result = await SaveChangesAsync();

                DeleteImageFileFromFileSystem(image);

                return result;
            }

            return false;
        }

        /// <summary>
        /// Logs the message and stack trace and rethrows, so it returns true or throws and never
        /// returns false.
        /// </summary>
        private async Task<bool> SaveChangesAsync()
        {
            try
            {
                await _context.SaveChangesAsync();
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError($"SaveChanges: Message = {ex.Message}");
                _logger.LogError($"SaveChanges: StackTrace = {ex.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Confines a relative path to the root folder; for example, with root C:\Data the path
        /// ..\x resolves to C:\x, fails the prefix check and yields null.
        /// </summary>
        private static string GetPathInsideRootDir(string path)
        {
            if (string.IsNullOrEmpty(path)) { return null; }

            // An empty RootDir means the current directory.
            var root = Path.GetFullPath(string.IsNullOrEmpty(Settings.RootDir) ? "." : Settings.RootDir);
            // The trailing separator keeps a sibling such as C:\DataX from passing as inside
            // C:\Data; the comparison ignores case.
            var rootWithSeparator = Path.EndsInDirectorySeparator(root) ? root : root + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(root, path));

            return fullPath.StartsWith(rootWithSeparator, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }

        /// <summary>
        /// Relative image paths are resolved against RootDir, rooted ones are used as they are, and
        /// delete errors are only logged.
        /// </summary>
        private void DeleteImageFileFromFileSystem(DigitalImage image)
        {
            if (image == null) { return; }

            var path = image.Path;

            if (!Path.IsPathRooted(path))
            {
                path = Path.Combine(Settings.RootDir, path);
            }
            
            try
            {
                System.IO.File.Delete(path);
            }
            catch (Exception ex)
            {
                _logger.LogError($"DeleteImageFileFromFileSystem: Message = {ex.Message}", DateTime.UtcNow.ToLongTimeString());
                _logger.LogError($"DeleteImageFileFromFileSystem: StackTrace = {ex.StackTrace}", DateTime.UtcNow.ToLongTimeString());
            }
        }

        /// <summary>
        /// Copies only the session's header fields; Id, DataPath and Materials are left to the
        /// caller or untouched.
        /// </summary>
        private void SetUserSessionProperties(UserSession userSession, UserSessionDTO userSessionDTO)
        {
            userSession.ArchiveDate = userSessionDTO.ArchiveDate;
            userSession.CandidateCampaignId = userSessionDTO.CandidateCampaignId;
            userSession.CandidateCommissionId = userSessionDTO.CandidateCommissionId;
            userSession.IsAgent = userSessionDTO.IsAgent;
            userSession.Participant = userSessionDTO.Participant;
            userSession.ParticipantAddress = userSessionDTO.ParticipantAddress;
            userSession.ParticipantRegionId = userSessionDTO.ParticipantRegionId;
            userSession.Position = userSessionDTO.Position;
            userSession.SubmitName = userSessionDTO.SubmitName;
        }

        private void SetMaterialProperties(Material material, MaterialDTO materialDTO)
        {
            // The session id from the DTO also picks the session folder into which
            // SetFilesProperties copies new files.
            material.UserSessionId = materialDTO.UserSessionId;
            material.IsValid = materialDTO.IsValid;
            material.Approved = materialDTO.Approved;
            material.OrderNumber = materialDTO.OrderNumber;
            material.Description = materialDTO.Description;
            material.MaterialShapeId = materialDTO.MaterialShapeId;
            material.MaterialTypeId = materialDTO.MaterialTypeId;
            material.MaterialSubtypeId = materialDTO.MaterialSubtypeId;
            material.ProducerTypeId = materialDTO.ProducerTypeId;
            material.ManufacturedOnOwnEquipment = materialDTO.ManufacturedOnOwnEquipment;
            material.ProducerName = materialDTO.ProducerName;
            material.ProducerLastName = materialDTO.ProducerLastName;
            material.ProducerMiddleName = materialDTO.ProducerMiddleName;
            material.ProducerAddress = materialDTO.ProducerAddress;
            material.ProducerRegionId = materialDTO.ProducerRegionId;
            material.ProducerInn = materialDTO.ProducerInn;
            material.NumberContract = materialDTO.NumberContract;
            material.DateContract = materialDTO.DateContract;
            material.ReleaseDate = materialDTO.ReleaseDate;
            material.Edition = materialDTO.Edition;
            material.PaymentDate = materialDTO.PaymentDate;
            material.Price = materialDTO.Price;
            material.BillNumber = materialDTO.BillNumber;
            material.PaidFromFund = materialDTO.PaidFromFund;
            material.IsAgent = materialDTO.IsAgent;
            material.DeclinedDataAndAppsInfo = materialDTO.DeclinedDataAndAppsInfo;
            material.DeclinedLegalRequirementsInfo = materialDTO.DeclinedLegalRequirementsInfo;

            // Each files call works only on images of its own type, so the five calls do not
            // remove each other's images.
            SetCustomersProperties(material, materialDTO.Customers);
            SetFilesProperties(material, DigitalImageType.Small, materialDTO.Images);
            SetFilesProperties(material, DigitalImageType.Big, materialDTO.BigImages);
            SetFilesProperties(material, DigitalImageType.Media, materialDTO.MediaImages);
            SetFilesProperties(material, DigitalImageType.Payment, materialDTO.PaymentsImages);
            SetFilesProperties(material, DigitalImageType.Agreement, materialDTO.AgreementsImages);
        }

        private void SetFilesProperties(Material material, DigitalImageType type,
            IEnumerable<FileInfoDTO> fileInfos)
        {
            // New files of this type go to RootDir\session id\FileDirs[type], which is created if
            // missing.
            var materialDir = Path.Combine(Settings.RootDir, material.UserSessionId.ToString(), Settings.FileDirs[type]);

            if (!Directory.Exists(materialDir)) { Directory.CreateDirectory(materialDir); }

            var bigMediaDir = string.Empty;

            // Media also prepares the BigMedia folder, because large media files are stored there
            // under the BigMedia type.
            if (type == DigitalImageType.Media)
            {
                bigMediaDir = Path.Combine(Settings.RootDir, material.UserSessionId.ToString(), Settings.FileDirs[DigitalImageType.BigMedia]);

                if (!Directory.Exists(bigMediaDir)) { Directory.CreateDirectory(bigMediaDir); }
            }

            // Удаляем файлы, которые не совпали
            foreach (var image in material.Images.Where(i => i.Type == type || (type == DigitalImageType.Media && i.Type == DigitalImageType.BigMedia)))
            {
                // Stored images of this type that the DTO no longer lists lose their row and their
                // file; a null list removes all of them, while listed ones only take the new
                // order.
                var imageInfo = fileInfos?.FirstOrDefault(i => i.Id == image.Id);

                if (imageInfo == null)
                {
                    _context.DigitalImages.Remove(image);
                    DeleteImageFileFromFileSystem(image);
                }
                else
                {
                    image.OrderNumber = imageInfo.OrderNumber;
                }
            }

            foreach (var imageInfo in fileInfos ?? Enumerable.Empty<FileInfoDTO>())
            {
                var imageType = type;
                // An entry is new when its id matches none of the material's images of any type.
                var image = material.Images.FirstOrDefault(i => i.Id == imageInfo.Id);

                if (image == null)
                {
                    // Если пришла пустой id - значит это новый файл и его нужно добавить
                    var fullPath = imageInfo.Id == null ? imageInfo.Path : Path.Combine(Settings.RootDir, imageInfo.Path);

                    FileInfo fileInfo = new FileInfo(fullPath);

                    var destinationFilename = Path.Combine(materialDir, Path.GetFileName(imageInfo.Path));

                    destinationFilename = FSHelper.EncodeFileName(Encoding.Default, Settings.ZipEncoding, destinationFilename);

                    // 4194304 bytes is 4 MiB; for example, a 5,242,880-byte media file is stored
                    // in the BigMedia folder with type BigMedia, while a 3 MiB one stays Media.
                    if (type == DigitalImageType.Media && fileInfo.Length > 4194304)
                    {
                        //Если сейчас сохраняется медиафайл с прошлой страницы И ФАЙЛ БОЛЬШОЙ - сохранить в папку BigMedia
                        imageType = DigitalImageType.BigMedia;
                        destinationFilename = Path.Combine(bigMediaDir, Path.GetFileName(imageInfo.Path));
                    }

                    // The destination name goes through the FSHelper calls in this order before
                    // the copy.
                    destinationFilename = FSHelper.GetFileNamePluPlusIfExistsPath(destinationFilename);
                    destinationFilename = FSHelper.TrimFileName(destinationFilename);

                    System.IO.File.Copy(Path.Combine(Settings.RootDir, imageInfo.Path), destinationFilename);

                    // The DTO entry is updated with the final file name and its path relative to
                    // RootDir, the same values the new image row stores.
                    imageInfo.Name = Path.GetFileName(destinationFilename);
                    imageInfo.Path = destinationFilename.Replace(Settings.RootDir, string.Empty).Trim('\\');

                    image = new DigitalImage
                    {
                        Name = imageInfo.Name,
                        Path = imageInfo.Path,
                        Type = imageType,
                        OrderNumber = imageInfo.OrderNumber
                    };

                    // The image is linked only through the material's collection; its row is
                    // written by the caller's save.
                    material.Images.Add(image);
                }
            }
        }

        private void SetCustomersProperties(Material material, IEnumerable<CustomerDTO> customerInfos)
        {
            #region Выгружаем прошлых заказчиков
            // A null customer list leaves existing customers untouched, unlike files, where a null
            // list removes them.
            if (customerInfos != null)
            {
                // Удаляем заказчиков, которые не совпали

                var removedCustomers = material.Customers.Where(c => !customerInfos.Any(ci => ci.Id == c.Id)).ToList();
                // Customers are split by id: stored ones absent from the DTO are removed, matching
                // ones updated, and DTO entries with unknown ids added as new customers.
                var editedCustomers = customerInfos.Where(ci => material.Customers.Any(c => c.Id == ci.Id)).ToList();
                var addedCustomers = customerInfos.Where(ci => !material.Customers.Any(c => c.Id == ci.Id)).ToList();

                _context.Customers.RemoveRange(removedCustomers);

                foreach (var customerInfo in editedCustomers)
                {
                    var customer = material.Customers.First(c => c.Id == customerInfo.Id);

                    SetCustomertProperties(customerInfo, customer, material);
                }

                foreach (var customerInfo in addedCustomers)
                {
                    var customer = new Customer();

                    SetCustomertProperties(customerInfo, customer, material);
                    material.Customers.Add(customer);
                }
            }
            #endregion
        }

        private void SetCustomertProperties(CustomerDTO customerInfo, Customer customer, Material material)
        {
            customer.Name = customerInfo.Name;
            customer.OrderNumber = customerInfo.OrderNumber;
            customer.Address = customerInfo.Address;
            // When the DTO gives no material id, the customer is bound to the material being
            // saved.
            customer.MaterialId = customerInfo.MaterialId ?? material.Id;
            customer.RegionId = customerInfo.RegionId;
            customer.TypeId = customerInfo.TypeId;
        }
    }
}
