/*
 * Checks BaseVi.CompressBytes and both HttpResult constructors. Compression must round-trip
 * through gzip. A BaseVo keeps its status, message and timestamp but drops its data. Any other
 * object becomes a status 200 carrying that same object, stamped with the current time.
 */
using System.IO.Compression;
using System.Text;
using LiveAnchoView.Data.inc;
using Xunit;

namespace LiveAnchoView.Tests;

public class DataContractTests
{
    [Fact]
    public void CompressBytesGivesGzipThatDecompressesToTheInput()
    {
        var input = Encoding.UTF8.GetBytes("短视频监控宝 短视频监控宝 短视频监控宝");

        var compressed = BaseVi.CompressBytes(input);

        using var unzipped = new MemoryStream();
        // Decompressing with the standard GZipStream shows that the output is real gzip, not
        // merely a format the app can reverse.
        new GZipStream(new MemoryStream(compressed), CompressionMode.Decompress).CopyTo(unzipped);
        Assert.Equal(input, unzipped.ToArray());
    }

    [Fact]
    public void HttpResultFromBaseVoCopiesStatusMessageAndTimestampButNotData()
    {
        var vo = new BaseVo { status = 403, message = "expired", timestamp = new DateTime(2026, 1, 2), data = new RtData { body = "b" } };

        var result = new HttpResult(vo);

        Assert.Equal((403, "expired", new DateTime(2026, 1, 2)), (result.status, result.message, result.timestamp));
        Assert.Null(result.data);
    }

    [Fact]
    public void HttpResultFromAnyObjectIsA200CarryingIt()
    {
        var before = DateTime.Now;
        var payload = new RtData { body = "b" };

        // The cast ensures the object overload is called, not the BaseVo one.
        var result = new HttpResult((object)payload);

        Assert.Equal(200, result.status);
        Assert.Same(payload, result.data);
        // The timestamp must fall between a moment taken before construction and one taken after
        // it, so it is read at construction.
        Assert.InRange(result.timestamp, before, DateTime.Now);
    }
}
