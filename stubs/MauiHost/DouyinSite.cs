// Serves the stand-in Douyin site of stubs/douyin on this machine: the post list for a path with
// web/aweme/post/, the verify page under /verify, and the home page for any other path.
using System.Net;

namespace MauiHost;

public static class DouyinSite
{
    public static void Start(string url)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(url.TrimEnd('/') + "/");
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                var path = context.Request.Url!.AbsolutePath;
                var file = path.Contains("web/aweme/post/") ? "post.json" : path.StartsWith("/verify") ? "verify.html" : "home.html";
                context.Response.ContentType = file.EndsWith(".json") ? "application/json" : "text/html; charset=utf-8";
                await context.Response.OutputStream.WriteAsync(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "douyin", file)));
                context.Response.Close();
            }
        });
    }
}
