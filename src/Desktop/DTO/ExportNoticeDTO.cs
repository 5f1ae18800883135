/*
 * Describes one export request: the session, the target path, the notice content, and conclusions
 * that each have a UipName, a numeration value and PDF and Word content. Options give the
 * materials list's starting number, the export date and the material ids to leave out.
 */
using System;

namespace Desktop.DTO;

public class ExportNoticeDTO
{
    public Guid UserSessionId { get; set; }

    public string ExportPath { get; set; }
    public NoticeInfo Notice { get; set; }
    public ConclusionInfo[] Conclusions { get; set; }
    public ExportNoticeOptions Options { get; set; }
}

public class NoticeInfo
{
    public string Content { get; set; }
}

public class ConclusionInfo
{
    public string UipName { get; set; }
    public string NumerationValue { get; set; }
    public string PdfContent { get; set; }
    public string WordContent { get; set; }
}

public class ExportNoticeOptions
{
    public int MaterialsListStartNum { get; set; }
    public DateTime ExportDate { get; set; }
    public Guid[] ExcludedMaterials { get; set; }
}
