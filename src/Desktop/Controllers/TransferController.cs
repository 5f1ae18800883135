/*
 * Exposes HTTP POST endpoints, routed as api/Transfer/{action}, that hand import and export work
 * to transfer services injected per action. Import actions wrap the returned session in a DTO.
 * Export actions await the exporter, then open its output files with the shell. Transfer options
 * are read from configuration once, in the constructor, and supply the zip compression flag to
 * both exports.
 */
using Desktop.DTO;
using Desktop.Storage;
using Desktop.Transfer;
using Desktop.Utilities;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Desktop.Options;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace Desktop.Controllers
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class TransferController : ControllerBase
    {
        private readonly StorageContext _context;
        private ILogger<TransferController> _logger;
        private readonly TransferOptions _transferOptions;

        public TransferController(StorageContext context, ILogger<TransferController> logger, IConfiguration configuration)
        {
            _context = context;
            _logger = logger;
            // Options are resolved once per controller instance, so every action on this instance
            // sees the same settings.
            _transferOptions = OptionsManager.GetTransferOptions(configuration);
        }

        [HttpPost]
        public async Task<UserSessionDTO> ImportDictionaries(string path,
            [FromServices] Transfer.ImportDictionaries importDictionaries)
        {
            var userSession = await importDictionaries.Import(path);
            // A null session from the importer comes back as a null response rather than an error.
            return userSession == null
                ? null
                : new UserSessionDTO(userSession, 0);
        }

        [HttpPost]
        public async Task<UserSessionDTO> ImportNotice(string path,
            [FromServices] Transfer.ImportNotice importNotice)
        {
            // Unlike dictionary import, the notice importer also receives Settings.RootDir along
            // with the requested path.
            var userSession = await importNotice.Import(Settings.RootDir, path);
            return userSession == null
                ? null
                : new UserSessionDTO(userSession, 0);
        }

        [HttpPost]
        public async Task<bool> ExportNotice([FromBody] ExportNoticeDTO exportObject,
            [FromServices] Transfer.ExportNotice exporter)
        {
            _logger.LogInformation("--- Notice export starts ---");
            await exporter.Export(exportObject.UserSessionId, exportObject.ExportPath, exportObject.Notice, exportObject.Options,
                _transferOptions.NoCompressZipEntries);
            // Runs only after Export has been awaited, so an exception from the export skips both
            // this launch and the closing log line.
            FSHelper.ShellExecuteFile(exporter.FileNames.Notice);
            _logger.LogInformation("--- Notice export ends ---");
            return true;
        }

        [HttpPost]
        public async Task<bool> ExportNoticeApproved([FromBody] ExportNoticeDTO exportObject,
            [FromServices] Transfer.ExportNoticeApproved exporter)
        {
            await exporter.Export(exportObject.UserSessionId, exportObject.ExportPath, exportObject.Notice, exportObject.Conclusions, exportObject.Options,
                _transferOptions.NoCompressZipEntries);
            // Files open in ascending path order, whatever order the exporter listed them in; an
            // empty collection opens nothing.
            foreach (var path in exporter.ConclusionFilePaths.OrderBy(e => e))
            {
                FSHelper.ShellExecuteFile(path);
            }

            // Failures surface as exceptions, so false is never returned.
            return true;
        }
    }
}
