/*
 * Exports a notice limited to approved materials, marks each exported material as checked and
 * numbers the materials from a configurable start. It then writes conclusion documents, delivered
 * as base64 text, into the export folder. Export sets the starting number before it runs the
 * inherited export. It writes conclusions only after that export has finished.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using Desktop.DTO;
using Microsoft.EntityFrameworkCore;
using Desktop.Model;
using Desktop.Model.Dictionaries;
using Aspose.Words;
using Desktop.Storage;

namespace Desktop.Transfer
{
    /// <summary>
    /// Класс для экспорта уведомления - ЭДК.
    /// </summary>
    public class ExportNoticeApproved : ExportNotice
    {
        /// <summary>
        /// Starting number for the materials list. It stays 1 unless options supply another value,
        /// and a supplied value is kept across later calls that pass no options.
        /// </summary>
        private int _materialsListStartNum = 1;
        /// <summary>
        /// Пути до файлов с заключением
        /// </summary>
        public List<string> ConclusionFilePaths { get; private set; } = new List<string>();

        /// <summary>
        /// Конструктор.
        /// </summary>
        public ExportNoticeApproved(StorageContext context, ILogger<ExportNoticeApproved> logger, IConfiguration configuration) : base(context, logger, configuration)
        {

        }

        protected override bool AdditionalFilter(Material m)
        {
            // A null Approved counts as not approved, so only materials with Approved set to true
            // pass.
            return m.Approved.GetValueOrDefault();
        }

        protected override XAttribute CreateCheckedAttribute()
        {
            return new XAttribute("checked", true);
        }

        protected override int GetNum(int orderNumber)
        {
            // Shifts the 1-based order number by the start: with a start of 5, order number 1
            // gives 5 and order number 3 gives 7.
            return _materialsListStartNum - 1 + orderNumber;
        }

        /// <summary>
        /// Метод запускает экспорт данных.
        /// </summary>
        /// <param name="targetPath">Путь для экспорта.</param>
        public async Task Export(Guid userSessionId, string targetPath, NoticeInfo notice, ConclusionInfo[] conclusions, ExportNoticeOptions options = null, bool noCompressZipEntries = false)
        {
            // Must be set before the inherited Export call so that any numbering done through
            // GetNum during that export uses it.
            _materialsListStartNum = options?.MaterialsListStartNum ?? _materialsListStartNum;

            await Export(userSessionId, targetPath, notice, options, noCompressZipEntries);

            await ExportConclusions(conclusions);
        }

        private async Task ExportConclusions(ConclusionInfo[] conclusions)
        {
            foreach (var conclusion in conclusions)
            {
                // Convert.FromBase64String throws a FormatException on text that is not valid
                // base64, which also stops the loop before the remaining conclusions.
                if (!string.IsNullOrEmpty(conclusion.PdfContent))
                {
                    var pdfPath = FileNames.PdfConclusion(conclusion.UipName + "_" + conclusion.NumerationValue);
                    await File.WriteAllBytesAsync(pdfPath, Convert.FromBase64String(conclusion.PdfContent));
                    ConclusionFilePaths.Add(pdfPath);
                }

                // Word content is reloaded with Aspose.Words and saved in the .doc format. Only
                // the PDF paths are recorded in ConclusionFilePaths.
                if (!string.IsNullOrEmpty(conclusion.WordContent))
                {
                    var docPath = FileNames.WordConclusion(conclusion.UipName + "_" + conclusion.NumerationValue);

                    var stream = new MemoryStream(Convert.FromBase64String(conclusion.WordContent));
                    var doc = new Document(stream);
                    doc.Save(docPath, SaveFormat.Doc);
                }
            }
        }


    }
}
