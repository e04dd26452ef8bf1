/*
 * Loads a data item's link in an embedded WebView and, for items whose platform is "dy", reads the
 * page's video list and raises MainPageCommandEvent with it. OpenBrowserParse must run first: it
 * stores the parse rule, update flag and source URL in static properties that DyParse and
 * GetDyRender read later, after OnWebViewNavigated fires. DyParse runs the rule script and can add
 * items fetched by GetDyRender. GetDyRender records list-request URLs inside the page and fetches
 * them again through HttpRequestHelper, using cookies copied by getDyCookie. Two timers switch the
 * visible view between the WebView and blazorWebView, and Alert writes every step to a rotating
 * log file.
 */
using Autofac.Core.Activators.Delegate;
using LiveAnchoView.components.live;
using LiveAnchoView.model;
using LiveAnchoView.model.client;
using LiveAnchoView.util;
using LiveAnchoView.view.douyin;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Runtime.ConstrainedExecution;
using System.Security.Policy;
using System.Timers;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace LiveAnchoView;
///<summary>
///             页面
///</summary>
public partial class MainPage : ContentPage
{
    /// <summary>
    /// Raised once per parsed page with the "DouyinHomePageData" command, carrying the merged page
    /// data and the DataItem that started the load.
    /// </summary>
    public event MainPageHandler? MainPageCommandEvent;
    public delegate void MainPageHandler(object sender, AppArgs args);
    /// <summary>
    /// Static, so Alert calls from any page instance or thread append to the shared log file one at
    /// a time.
    /// </summary>
    private static Object LogWriteLock = new Object();
    private DataItem? Data { get; set; }
    private System.Timers.Timer? TimeoutCloseTimer { get; set; }
    private System.Timers.Timer? TimeoutPageLoadedTimer { get; set; }
    /// <summary>
    /// These three values are static, so every MainPage instance sees whichever values the latest
    /// OpenBrowserParse call set.
    /// </summary>
    private static string? WebViewRules { get; set; } = "";
    private static string WebSourceUrl { get; set; } = "";
    private static bool WebPageUpdate { get; set; } = true;

    /// <summary>
    /// Set from the page's verify_data check in DyParse; when true, parsing stops and the WebView
    /// is shown instead.
    /// </summary>
    private bool verifyDataPage { get; set; } = false;

    private Microsoft.Maui.Controls.Window? currWindow { get; set; } = null;

    private Cookie cookie = new Cookie();


    /// <summary>
    ///     构造函数
    /// </summary>
    public MainPage()
    {
        InitializeComponent();
        // Log files go under Setting.currPath/logs; Directory.CreateDirectory does nothing when
        // the folder already exists.
        string logPath = Path.Combine(Setting.currPath, "logs");
        if (!File.Exists(logPath))
        {
            Directory.CreateDirectory(logPath);
        }
        // 1000 * 120 = 120000 ms; once started by OpenBrowserParse, initTimeoutCloseTimerUpdate
        // hides and unloads the WebView after two minutes.
        TimeoutCloseTimer = new(1000 * 120);
        TimeoutCloseTimer.Elapsed += initTimeoutCloseTimerUpdate;
        // 1000 * 30 = 30000 ms; if PageSuccessLoad has not disabled it by then, the loading panel
        // is hidden anyway and blazorWebView shown, and the timer turns itself off so it fires
        // only once.
        TimeoutPageLoadedTimer = new(1000 * 30);//加载超时
        TimeoutPageLoadedTimer.Elapsed += (object? sender, ElapsedEventArgs e) =>
        {
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
            {
                PageLoadStack.IsVisible = false;
                blazorWebView.IsVisible = true;
            });

            TimeoutPageLoadedTimer.Enabled = false;
        };
        // Started in the constructor, so the 30 s countdown covers the first page load from the
        // moment the page is created.
        TimeoutPageLoadedTimer.Enabled = true;


        LableAppName.Text = "短视频监控宝";
        LableAppVersion.Text = "v1.2";
        Title = "短视频监控宝";
    }

    /// <summary>
    /// Holds the lock while checking size, rotating and appending, so a rotation cannot interleave
    /// with another thread's write.
    /// </summary>
    public async void Alert(string message)
    {
        lock (LogWriteLock)
        {
            string alertPath = Path.Combine(Setting.currPath, "logs", "app.txt");
            if (File.Exists(alertPath))
            {
                var fileInfo = new FileInfo(alertPath);
                // Rotation threshold is 5 * 1024 * 1024 = 5,242,880 bytes; the size is checked
                // before the write, so a file can go past it by one line.
                if (fileInfo.Length > 5 * 1024 * 1024)
                {
                    // Renames app.txt to app_<Unix ms>.txt, e.g. app_1700000000000.txt, and the
                    // append below then starts a fresh app.txt.
                    File.Move(alertPath, alertPath.Replace(".txt", "_" + DateTimeOffset.Now.ToUnixTimeMilliseconds() + ".txt"));
                }
            }
            File.AppendAllText(alertPath, DateTime.Now.ToShortTimeString() + "[INFO]:" + message + "\n");
        }
    }

    /// <summary>
    /// 打开网页
    /// </summary>
    /// <param name="data"></param>
    /// <param name="parseRules"></param>
    /// <param name="isPageUpdate"></param>
    public void OpenBrowserParse(DataItem data, string parseRules, bool isPageUpdate)
    {
        // Stores the item for OnWebViewNavigated's platform check and for the event payload, plus
        // the rule and update flag DyParse uses; isPageUpdate false makes the WebView visible and
        // forces GetDyRender to run.
        this.Data = data;
        MainPage.WebPageUpdate = isPageUpdate;
        MainPage.WebViewRules = parseRules;
        TimeoutCloseTimer?.Start();
        MainPage.WebSourceUrl = data.link;
        // initWebView runs on a pool thread and hands the actual WebView changes to the UI
        // dispatcher.
        Task.Factory.StartNew(() =>
        {
            initWebView(data.link);
        });

    }

    /// <summary>
    /// 程序开始加载服务
    /// </summary>
    public event System.EventHandler<LiveServiceDataToClentModel>? OnPostBar;
    /// <summary>
    /// 程序开始加载服务
    /// </summary>
    public event System.EventHandler<AppArgs>? OnCheckUpdate;


    private async void PostBar_Clicked(object sender, System.EventArgs args)
    {
        // Forwards the click as an "UpdateRow" command with value 1 and no payload to OnPostBar
        // subscribers.
        OnPostBar?.Invoke(this, new LiveServiceDataToClentModel("UpdateRow", 1, null));
    }



    #region 浏览器支持
    ///<summary>
    ///     页面成功加载
    ///</summary>
    public void PageSuccessLoad()
    {
        Alert("PageSuccessLoad");
        TimeoutPageLoadedTimer!.Enabled = false;
        Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
        {
            PageLoadStack.IsVisible = false;
            blazorWebView.IsVisible = true;
        });
    }

    ///<summary>
    ///     关闭webView
    ///</summary>
    private void initTimeoutCloseTimerUpdate(object? sender, ElapsedEventArgs e)
    {
        Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
        {
            webView.IsVisible = false;
            blazorWebView.IsVisible = true;
            TimeoutCloseTimer!.Stop();

            // 从内存中卸载 WebView
            webView.Source = null;
        });
    }

    ///<summary>
    ///     构造 init webView webview
    ///</summary>
    public void initWebView(string url)
    {
        if (url.Contains("?"))
        {
            url = url.Substring(0, url.IndexOf("?"));
        }
        // Each load gets a new, empty cookie container for the WebView; request cookies for later
        // HTTP calls are copied separately by getDyCookie.
        CookieContainer cookieContainer = new CookieContainer();
        Uri uri = new Uri(url, UriKind.RelativeOrAbsolute);

        Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
        {
            webView.Cookies = cookieContainer;
            webView.Source = new UrlWebViewSource { Url = uri.ToString() };
            // When the page is not an update run, the WebView is shown in place of blazorWebView
            // so the user sees the page while it loads.
            if (!MainPage.WebPageUpdate)
            {
                webView.IsVisible = true;
                blazorWebView.IsVisible = false;
            }
        });
    }
    private async void getDyCookie()
    {
        // Reads document.cookie as a JSON array string; each entry like " a=b=c" is split on the
        // first '=' only, giving name "a" and value "b=c", and is added to HttpRequestHelper's
        // shared container for the "/" path.
        var cookieEv = await webView.EvaluateJavaScriptAsync("JSON.stringify(document.cookie.split(';'))");
        if (cookieEv != null && cookieEv !="null")
        {
            // The script result comes back quoted and escaped, so all backslashes and a leading
            // quote are removed before the text is read as a JSON list.
            cookieEv = cookieEv.Replace("\\", "");
            if (cookieEv.StartsWith("\""))
            {
                cookieEv = cookieEv.Substring(1);
            }
            cookieEv = cookieEv.Replace("\\\\\"", "\\\"");
            List<string>? cookies = JsonConvert.DeserializeObject<List<string>>(cookieEv);
            if (cookies != null)
            {
                foreach (string cookie in cookies)
                {
                    if (cookie.Contains("=")) {
                        string[] nameValue = cookie.Split("=", 2);
                        HttpRequestHelper.cookie.Add(new Cookie(nameValue[0].Trim(), nameValue[1].Trim(), "/", "douyin.com"));
                    };                   
                }
            }
        }

    }

    private async Task<List<DouyinWebDataModelDataItem>> GetDyRender()
    {
        // video_limit sets how many scroll rounds run; 0 means the default of 2 rounds.
        int pages = (int)Setting.getConfig("video_limit");
        if(pages == 0)
        {
            pages = 2;
        }
        ///监听视频刷新
        await webView.EvaluateJavaScriptAsync("window.urls=[];let code=function(){var open=window.XMLHttpRequest.prototype.open;window.XMLHttpRequest.prototype.open=function(method,url,async){if(url.indexOf('web/aweme/post/')>-1){window.urls.push(url)}return open.apply(this,arguments)}};var script=document.createElement('script');script.textContent='('+code+')()';(document.head||document.documentElement).appendChild(script);");

        // Before this loop, an injected script wraps XMLHttpRequest.open so that every request URL
        // containing "web/aweme/post/" is pushed into window.urls; each scroll below loads more
        // items and adds more URLs.
        for (int i = 0; i < pages; i++)
        {
            // Waits up to 300 checks 2 s apart, about 10 minutes per round, for a verification box
            // to be gone; the loop exits as soon as the check returns anything other than "false".
            for (int j = 0; j < 300; j++)
            {
                var captcha = await webView.EvaluateJavaScriptAsync("document.getElementById('captcha_container')==null || document.getElementById('captcha_container').style.display=='none'");
                Alert("VerifyResult" + captcha);
                // The check is true when no captcha_container element exists or it is hidden, so
                // only "false" keeps the loop waiting.
                if (captcha != "false")
                {
                    break;
                }  
                Alert("需要在弹出页面中，完成滑块验证");
                Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
                {
                    webView.IsVisible = true;
                    blazorWebView.IsVisible = false;
                });
                // The close timer starts again while the slider is pending, so it does not unload the
                // WebView while the user is still solving it.
                TimeoutCloseTimer?.Stop();
                TimeoutCloseTimer?.Start();
                await Task.Delay(2000);
            }
            // Scrolls to the bottom so the page requests the next batch, then waits 2 s for that
            // request to be recorded.
            await webView.EvaluateJavaScriptAsync("window.scrollTo(0, document.body.scrollHeight);");
            await Task.Delay(2000);
        }

        /// 获取监听到的URL;
        var urlsEv = await webView.EvaluateJavaScriptAsync("JSON.stringify(window.urls)");
        Alert("urls:"+ urlsEv);

        var datas = new List<DouyinWebDataModelDataItem>();
        // A missing or "null" result leaves datas empty, so callers get an empty list rather than
        // null.
        if (urlsEv != null && urlsEv != "null")
        {
            urlsEv = urlsEv.Replace("\\", "");
            if (urlsEv.StartsWith("\""))
            {
                urlsEv = urlsEv.Substring(1);
            }
            urlsEv = urlsEv.Replace("\\\\\"", "\\\"");
            var urls = JsonConvert.DeserializeObject<List<string>>(urlsEv);
            // Tracks aweme_id values already added, so the same video returned by two captured
            // URLs is kept only once.
            var idsList = new List<string>();
            var douyinUrl = Setting.getConfig("douyin_url");
            foreach (var url in urls)
            {
                // Uses the string-content overload, which sends HttpRequestHelper's shared cookie
                // container (filled by getDyCookie) and sets the source page as Referer; the
                // captured path is appended to the configured douyin_url.
                var html = HttpRequestHelper.HttpGet(douyinUrl+url,"",true,WebSourceUrl);
                // A failed request returns "", which deserializes to null, so that URL is skipped.
                var aweme_list = JsonConvert.DeserializeObject<DouyinWebDataAwemeList>(html);
                if (aweme_list != null)
                {
                    aweme_list.aweme_list.ForEach(item => {
                        if(idsList.Contains(item.aweme_id))
                        {
                            return;
                        }
                        idsList.Add(item.aweme_id);
                        var bitRateList = new List<DouyinWebDataModelBitRateListItem>();
                        // Keeps a bit rate entry only when its data_size exceeds every earlier
                        // one, e.g. sizes 500, 300, 800 keep 500 and 800, in order of growing
                        // size.
                        int maxBit = 0;
                        item.video.bit_rate.ForEach(bitRate =>
                        {
                            var playAddr = new List<DouyinWebDataModelPlayAddrItem>();
                            playAddr.Add(new DouyinWebDataModelPlayAddrItem()
                            {
                                src = bitRate.play_addr.url_list.First(),
                            });
                            var itemBitRate = new DouyinWebDataModelBitRateListItem()
                            {
                                dataSize = bitRate.play_addr.data_size,
                                width = bitRate.play_addr.width,
                                height = bitRate.play_addr.height,
                                playAddr = playAddr,
                                qualityType = bitRate.quality_type,
                            };
                            if (bitRate.play_addr.data_size > maxBit)
                            {
                                bitRateList.Add(itemBitRate);
                                maxBit = bitRate.play_addr.data_size;
                            }
                            
                        });
                        // If no bit rate passed, including when the list is empty, the video's
                        // main play_addr becomes the single entry, without a quality type.
                        if (bitRateList.Count == 0)
                        {
                            var playAddr = new List<DouyinWebDataModelPlayAddrItem>();
                            playAddr.Add(new DouyinWebDataModelPlayAddrItem()
                            {
                                src = item.video.play_addr.url_list.First(),
                            });
                            var itemBitRate = new DouyinWebDataModelBitRateListItem()
                            {
                                dataSize = item.video.play_addr.data_size,
                                width = item.video.play_addr.width,
                                height = item.video.play_addr.height,
                                playAddr = playAddr
                            };
                            bitRateList.Add(itemBitRate);
                        }
                        // Copies the fields the app uses into its own model; first() is taken from
                        // each URL list, so each list needs at least one entry.
                        datas.Add(new DouyinWebDataModelDataItem()
                        {
                            awemeId = item.aweme_id,
                            
                            awemeControl = new DouyinWebDataModelAwemeControl()
                            {
                                canComment = item.aweme_control.can_comment,
                                canForward = item.aweme_control.can_forward,
                                canShare = item.aweme_control.can_share,
                                canShowComment = item.aweme_control.can_show_comment
                            },
                            desc = item.desc,
                            createTime = item.create_time,
                            video = new DouyinWebDataModelVideo()
                            {
                                width = item.video.width,
                                height = item.video.height,
                                ratio = item.video.ratio,
                                duration = item.video.duration,
                                bitRateList = bitRateList,
                                originCover = item.video.origin_cover.url_list.First()
                            },
                            isPrivate = item.status.private_status,
                            stats = new DouyinWebDataModelStats()
                            {
                                diggCount = item.statistics.digg_count,
                                playCount = item.statistics.play_count,
                                collectCount = item.statistics.collect_count,
                                commentCount = item.statistics.comment_count,
                                shareCount = item.statistics.share_count
                            }

                        });
                    });
                }
            }
        }
        
        // Items are in the order their URLs were captured; DyParse sorts after merging.
        return datas;
    }
    /// <summary>
    ///  抖音页面解析
    /// </summary>
    private async void DyParse()
    {
        // The 2 s wait gives the page's scripts time to run after navigation before anything is
        // read.
        await Task.Delay(2000);

        getDyCookie();

        // A null result skips all further handling; otherwise verify_data existing on the page
        // marks it as a verification page.
        var veriffyEv = await webView.EvaluateJavaScriptAsync("typeof(verify_data) != 'undefined'");
        if (veriffyEv != null)
        {
            Alert("verifyDataPage:" + veriffyEv);
            verifyDataPage = veriffyEv == "true";
            if (!verifyDataPage)
            {
                var render = "null";
                // The rule has line breaks and tabs removed so it runs as one expression; it is
                // tried up to 3 times, 1 s apart, until it returns something other than null or
                // "null".
                string rule = WebViewRules!.Replace("\r", "").Replace("\n", "").Replace("\t", "");
                Alert("rule:" + rule);
                for (var r = 0; r < 3; r++)
                {
                    render = await webView.EvaluateJavaScriptAsync(rule);
                    if (render != null && render != "null")
                    {
                        break;
                    }
                    await Task.Delay(1000);
                }
                Alert("render:" + render);
                if (render != null && render != "null")
                {
                    // Same unescaping as the cookie and URL results: backslashes and a leading
                    // quote removed before deserializing.
                    render = render.Replace("\\", "");
                    if (render.StartsWith("\""))
                    {
                        render = render.Substring(1);
                    }
                    render = render.Replace("\\\\\"", "\\\"");
                    DouyinWebDataModel? douyinWebData = null;
                    try
                    {
                        douyinWebData = JsonConvert.DeserializeObject<DouyinWebDataModel>(render);
                        // An empty or missing data list is replaced by a new list so the merge
                        // below can add to it.
                        if (douyinWebData.data == null || douyinWebData.data.Count == 0)
                        {
                            douyinWebData.data = new List<DouyinWebDataModelDataItem>();
                        }
                        List<DouyinWebDataModelDataItem> dataItemVedios;
                        // Extra items are fetched when this is not an update run or the rule found
                        // no items; an update run with items keeps only the rule's results.
                        if (!MainPage.WebPageUpdate || douyinWebData.data.Count == 0)
                        {
                            dataItemVedios = await GetDyRender();
                        }
                        else
                        {
                            dataItemVedios = new List<DouyinWebDataModelDataItem>();
                        }
                        // Adds only fetched items whose awemeId is not already in the rule's data,
                        // then the statement after the loop sorts all items by createTime, newest
                        // first.
                        dataItemVedios.ForEach(item =>
                        {
                            var exist = false;
                            foreach (var fdata in douyinWebData.data)
                            {
                                if (item.awemeId == fdata.awemeId)
                                {
                                    exist = true;
                                    break;
                                }
                            }
                            if (exist)
                            {
                                return;
                            }
                            douyinWebData.data.Add(item);
                        });
                        //排序
                        douyinWebData.data = (from element in douyinWebData.data orderby element.createTime descending select element).ToList();
                    }
                    catch(Exception ex)
                    {
                        // Any failure in deserializing, fetching or merging is logged and the
                        // WebView reloaded, which fires the Navigated event and runs DyParse
                        // again; no event is raised for this attempt.
                        Alert("解析出错:"+ex.Message);
                        Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
                        {
                            webView.Reload();
                        });
                        return;
                    }

                    if (douyinWebData != null)
                    {
                        // The event fires on the calling thread; the WebView is then hidden, the
                        // close timer stopped and the source cleared on the UI thread.
                        MainPageCommandEvent?.Invoke(this, new AppArgs("DouyinHomePageData", douyinWebData, this.Data));

                        Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
                        {
                            webView.IsVisible = false;
                            blazorWebView.IsVisible = true;
                            TimeoutCloseTimer!.Stop();
                            // 从内存中卸载 WebView
                            webView.Source = null;
                        });
                    }
                }

            }
            else
            {
                // On a verification page the WebView is shown for the user to finish the slider;
                // the close timer keeps running.
                Alert("需要在弹出页面中，完成滑块验证");
                Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
                {
                    webView.IsVisible = true;
                    blazorWebView.IsVisible = false;
                });
            }
        }
    }

    /// <summary>
    /// webview 加载
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void OnWebViewNavigated(object? sender, WebNavigatedEventArgs e)
    {

        // Only "dy" items are parsed; every navigation, including reloads after parse errors,
        // starts a new DyParse.
        if (this.Data != null && this.Data.platform == "dy")
        {
            DyParse();
        }
    }

    /// <summary>
    /// 用户列表点击
    /// </summary>
    private void Button_Clicked(object sender, System.EventArgs e)
    {
    }
    #endregion
}
