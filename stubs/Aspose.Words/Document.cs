// Stand-in for the Aspose.Words package, which is not served here (it needs a paid licence).
// It holds only what ExportNoticeApproved calls: a document read from a stream and saved to a
// path. Save writes the document as it was given; there is no conversion and no licence logic.
namespace Aspose.Words;

public enum SaveFormat
{
    Doc
}

public class Document
{
    private readonly byte[] _content;

    public Document(Stream stream)
    {
        using var copy = new MemoryStream();
        stream.CopyTo(copy);
        _content = copy.ToArray();
    }

    public void Save(string fileName, SaveFormat saveFormat)
    {
        File.WriteAllBytes(fileName, _content);
    }
}
