/*
 * Tests WeiXinRequest's official-account calls against the server set up through Stub. xUnit
 * builds a new instance for each test, so the constructor points the static WeiXinConfig at a
 * fresh copy of weixin.Config and forces one token fetch before every test. Limit and WriteLimit
 * reload and rewrite that file's /Config/Limit elements. In those elements, the inner text is a
 * fetch count, and the Value and DateTime attributes hold the last token or ticket and when it was
 * written. FirstFollower supplies a recipient openid for tests that need one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Wechat;
using Wechat.Enum;
using Wechat.Model;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs 5-18: the official account's APIs through WeiXinRequest, against the stand-in.
    /// </summary>
    public class WechatTests
    {
        /// <summary>
        /// The path of this test's own copy of weixin.Config.
        /// </summary>
        readonly string config;

        public WechatTests()
        {
            config = Stub.UseAccount();
            // A forced fetch, so every test starts with both the token count and the ticket count
            // at 1.
            WeiXinRequest.ReadToken(true);
        }

        /// <summary>
        /// The file is loaded again on each call, so the result shows whatever the library has
        /// written since.
        /// </summary>
        XmlElement Limit(string name)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(config);
            return (XmlElement)doc.SelectSingleNode("/Config/Limit/" + name);
        }

        /// <summary>
        /// Rewrites only the access_token element. The time format is one Convert.ToDateTime can
        /// read back.
        /// </summary>
        void WriteLimit(string value, DateTime time)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(config);
            XmlElement e = (XmlElement)doc.SelectSingleNode("/Config/Limit/获取access_token");
            e.SetAttribute("Value", value);
            e.SetAttribute("DateTime", time.ToString("yyyy-MM-dd HH:mm:ss"));
            doc.Save(config);
        }

        /// <summary>
        /// Indexing [0] throws if the account has no followers.
        /// </summary>
        static string FirstFollower()
        {
            string next, total, count;
            return WeiXinRequest.GetUserList(out next, out total, out count)[0].openid;
        }

        [Fact]
        public void ReadTokenFetchesTokenAndTicketAndCountsFetches()
        {
            XmlElement token = Limit("获取access_token");
            Assert.Equal("1", token.InnerText);
            // A token of 64 characters is stored in the Value attribute, with a write time under a
            // minute old.
            Assert.Equal(64, token.GetAttribute("Value").Length);
            Assert.True(DateTime.Now - Convert.ToDateTime(token.GetAttribute("DateTime")) < TimeSpan.FromMinutes(1));
            Assert.Equal("1", Limit("获取jsapi_ticket").InnerText);

            WeiXinRequest.ReadToken(true);
            // The earlier element object still holds the first token, so the next line compares
            // the old token with the new one.
            Assert.Equal("2", Limit("获取access_token").InnerText);
            Assert.NotEqual(token.GetAttribute("Value"), Limit("获取access_token").GetAttribute("Value"));
        }

        [Fact]
        public void ReadTokenTakesAFreshTokenFromTheFileAndRefreshesItWhenRejected()
        {
            // A five-minute-old token is taken from the file as it stands. The server rejects it,
            // the library fetches again once, and the count goes to 2.
            WriteLimit("a-token-the-platform-never-issued", DateTime.Now.AddMinutes(-5));
            WeiXinRequest.ReadToken();
            // The rejected token (40001) is replaced once and the call is repeated.
            Assert.Equal("0", WeiXinRequest.DeleteMenu().errcode);
            Assert.NotEqual("a-token-the-platform-never-issued", Limit("获取access_token").GetAttribute("Value"));
            Assert.Equal("2", Limit("获取access_token").InnerText);
        }

        [Fact]
        public void ReadTokenLeavesAStaleTokenInTheFile()
        {
            // The token is two hours old. The test expects the call to succeed while the file
            // keeps the old value.
            WriteLimit("a-token-the-platform-never-issued", DateTime.Now.AddHours(-2));
            WeiXinRequest.ReadToken();
            Assert.Equal("0", WeiXinRequest.DeleteMenu().errcode);
            Assert.Equal("a-token-the-platform-never-issued", Limit("获取access_token").GetAttribute("Value"));
        }

        [Fact]
        public void ExpiredTokenIsRefreshedAndTheCallRetried()
        {
            // The server ends every token issued so far. DeleteMenu must get a new one and retry,
            // which moves the count from 1 to 2.
            Stub.Expire();
            Assert.Equal("0", WeiXinRequest.DeleteMenu().errcode);
            Assert.Equal("2", Limit("获取access_token").InnerText);
        }

        [Fact]
        public void WrongSecretThrowsTheErrorText()
        {
            WeiXinConfig.AppSecret = "wrong";
            Exception e = Assert.Throws<Exception>(() => WeiXinRequest.ReadToken(true));
            // The exception text is a fixed prefix followed by ErrorMsg's text for code 40125.
            Assert.Equal("获取失败," + ErrorMsg.GetMsg("40125"), e.Message);
        }

        [Fact]
        public void JsSdkSignature()
        {
            string ticket = Limit("获取jsapi_ticket").GetAttribute("Value");
            // The JS-SDK string joins jsapi_ticket, noncestr, timestamp and url in that order,
            // with the URL and its query left unescaped, and takes the lower-case SHA1.
            string expected = Stub.Sha1("jsapi_ticket=" + ticket + "&noncestr=Wm3WZYTPz0wzccnW&timestamp=1414587457&url=http://mp.weixin.qq.com?params=value");
            Assert.Equal(expected, WeiXinRequest.Signature("http://mp.weixin.qq.com?params=value", "Wm3WZYTPz0wzccnW", "1414587457"));
        }

        [Fact]
        public void CustomerServiceMessage()
        {
            string json = "{\"touser\":\"" + FirstFollower() + "\",\"msgtype\":\"text\",\"text\":{\"content\":\"你好\"}}";
            Assert.True(WeiXinRequest.SendServiceMsg(json).state);
            // The openid appears once in the JSON, so Replace changes only the recipient. An
            // unknown recipient gives errcode 40003 rather than an exception.
            StateMsg unknown = WeiXinRequest.SendServiceMsg(json.Replace(FirstFollower(), "nobody"));
            Assert.Equal("40003", unknown.errcode);
        }

        [Fact]
        public void Menus()
        {
            // FistMeun and TwoMeun are the library's property names. The second button carries a
            // sub-menu in place of an action.
            MenuMsg menu = new MenuMsg
            {
                FistMeun = new Menu { name = "今日歌曲", type = MenuType.click, key = "V1001_TODAY_MUSIC" },
                TwoMeun = new Menu
                {
                    name = "菜单",
                    sub_button = true,
                    SubMenu = new List<Menu> { new Menu { name = "搜索", type = MenuType.view, url = "http://www.soso.com/" } }
                }
            };
            Assert.True(WeiXinRequest.CreateMenu(menu.ToJson()).state);
            string got = WeiXinRequest.GetMenu();
            Assert.Contains("V1001_TODAY_MUSIC", got);
            Assert.Contains("http://www.soso.com/", got);
            Assert.True(WeiXinRequest.DeleteMenu().state);
            // Once the menu is deleted, GetMenu throws instead of returning an error reply.
            Assert.Throws<Exception>(() => WeiXinRequest.GetMenu());
        }

        /// <summary>
        /// One result type for every group operation. Fields that a given reply lacks stay null.
        /// </summary>
        public class GroupResult : StateMsg
        {
            public string id { get; set; }
            public string name { get; set; }
            public string groupid { get; set; }
        }

        [Fact]
        public void Groups()
        {
            GroupResult created = WeiXinRequest.Groups<GroupResult>("{\"group\":{\"name\":\"测试组\"}}", GroupsType.GroupCreate);
            Assert.Equal("测试组", created.name);
            Assert.NotNull(created.id);
            // The GroupGet reply has no top-level id, so id stays null.
            Assert.Null(WeiXinRequest.Groups<GroupResult>("", GroupsType.GroupGet).id);
            Assert.True(WeiXinRequest.Groups<GroupResult>("{\"group\":{\"id\":" + created.id + ",\"name\":\"改名\"}}", GroupsType.GroupUpdate).state);
            string openid = FirstFollower();
            Assert.True(WeiXinRequest.Groups<GroupResult>("{\"openid\":\"" + openid + "\",\"to_groupid\":" + created.id + "}", GroupsType.GroupMove).state);
            // The user's group must be the one they were just moved into.
            Assert.Equal(created.id, WeiXinRequest.Groups<GroupResult>("{\"openid\":\"" + openid + "\"}", GroupsType.GropuGetUser).groupid);
            ReceiveGetGroupMsg group = WeiXinRequest.GetGroups().Single(g => g.id == created.id);
            Assert.Equal("改名", group.name);
            // After one move, the renamed group counts one member.
            Assert.Equal(1, group.count);
        }

        [Fact]
        public void GroupCreateErrorReplyGivesErrcode()
        {
            // A group with no name fails with errcode 40117, which comes back in the result, not
            // as an exception.
            GroupResult result = WeiXinRequest.Groups<GroupResult>("{\"group\":{}}", GroupsType.GroupCreate);
            Assert.Equal("40117", result.errcode);
            Assert.Null(result.id);
        }

        [Fact]
        public void TemporaryMedia()
        {
            string file = Stub.NewFile(".jpg");
            string mediaId = WeiXinRequest.MultimediaUploading(UploadType.image, file);
            string copy = Stub.NewFile(".jpg");
            WeiXinRequest.MultimediaDownLoading(mediaId, copy);
            // NewFile's bytes include CR, LF, NUL and 0xFF, so identical bytes show the upload and
            // download kept the data as binary.
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(copy));

            MultimediasReceiveUploadTemp temp = WeiXinRequest.UploadingTempMultimedia(UploadType.voice, Stub.NewFile(".amr"));
            Assert.True(temp.state);
            Assert.Equal("voice", temp.type);
            Assert.True(DateTime.Now - temp.created_at < TimeSpan.FromMinutes(1));
            string target = Path.Combine(Stub.NewFolder(), "voice.amr");
            Assert.True(WeiXinRequest.GetTempMultimedia(temp.media_id, target).state);
            // 3000 is the size NewFile writes.
            Assert.Equal(3000, File.ReadAllBytes(target).Length);
        }

        [Fact]
        public void MediaLocalChecks()
        {
            // For local failures these methods return a result whose errcode is "no", or a message
            // for a video that is not .mp4.
            Assert.Equal("no", WeiXinRequest.UploadingTempMultimedia(UploadType.image, "/no/such/file.jpg").errcode);
            Assert.Equal("只支持.mp4格式", WeiXinRequest.UploadingTempMultimedia(UploadType.video, Stub.NewFile(".avi")).errmsg);
            Assert.Equal("no", WeiXinRequest.UploadingMultimedia(UploadType.image, Stub.NewFile(".png")).errcode);
            Assert.Equal("no", WeiXinRequest.UploadingCustomerServiceHeadImg(Stub.NewFile(".png"), "kf1@test").errcode);
            // The older upload and download methods throw instead when the path does not exist.
            Assert.Throws<Exception>(() => WeiXinRequest.MultimediaUploading(UploadType.image, "/no/such/file.jpg"));
            Assert.Throws<Exception>(() => WeiXinRequest.MultimediaDownLoading("id", "/no/such/file.jpg"));
        }

        /// <summary>
        /// Builds one article around thumb media id "thumb", with only the title varying.
        /// </summary>
        static MultimediasSendNew News(string title)
        {
            return new MultimediasSendNew
            {
                Items = new List<New> { new New { title = title, thumb_media_id = "thumb", author = "作者", digest = "摘要", show_cover_pic = "1", content = "<p>正文</p>", content_source_url = "http://example.com/" } }
            };
        }

        [Fact]
        public void PermanentMedia()
        {
            MultimediasReceiveNew news = WeiXinRequest.AddNews(News("标题"));
            Assert.True(news.state);
            MultimediasSendUpdateNew update = new MultimediasSendUpdateNew { media_id = news.media_id, index = 0, News = News("新标题") };
            // Quotes and a newline in the content must survive the update and come back unchanged
            // from GetMultimedia.
            update.News.Items[0].content = "<p class=\"lead\">第一行\n第二行</p>";
            Assert.True(WeiXinRequest.UpdateNews(update).state);
            New saved = WeiXinRequest.GetMultimedia<Contens>(news.media_id).news_item[0];
            Assert.Equal("新标题", saved.title);
            Assert.Equal(update.News.Items[0].content, saved.content);

            MultimediasReceiveUploadTemp image = WeiXinRequest.UploadingMultimedia(UploadType.image, Stub.NewFile(".jpg"));
            Assert.True(image.state);
            MultimediasReceiveUploadTemp video = WeiXinRequest.UploadingVideo("视频", "介绍", Stub.NewFile(".mp4"));
            Assert.True(video.state);
            Assert.NotNull(video.media_id);

            MultimediasTotal total = WeiXinRequest.GetMultimediasTotal();
            // The counts are only checked to be at least 1, since other tests may also have added
            // media to the account.
            Assert.True(total.news_count >= 1 && total.image_count >= 1 && total.video_count >= 1);
            NewsList list = WeiXinRequest.GetNewMediaList(0);
            Assert.Contains(list.item, n => n.media_id == news.media_id && n.content.news_item[0].title == "新标题");
            OtherMultimdiasList images = WeiXinRequest.GetOthersMediaList(MultimediasUploadType.image, 0);
            // The stored name is the file name NewFile gives, media.jpg.
            Assert.Contains(images.item, i => i.media_id == image.media_id && i.name == "media.jpg");

            Assert.Equal("0", WeiXinRequest.DelMultimedia(image.media_id).errcode);
            Assert.Equal(total.image_count - 1, WeiXinRequest.GetMultimediasTotal().image_count);
            // Deleting the same id a second time gives errcode 40007.
            Assert.Equal("40007", WeiXinRequest.DelMultimedia(image.media_id).errcode);
        }

        [Fact]
        public void Users()
        {
            string next, total, count;
            List<SendUser> users = WeiXinRequest.GetUserList(out next, out total, out count);
            // total equals the number of openids returned, so one page holds every follower, and
            // next is the last of them.
            Assert.Equal(total, users.Count.ToString());
            Assert.Equal(users.Last().openid, next);
            // The page after the last follower comes without data.
            Assert.Empty(WeiXinRequest.GetUserList(out next, out total, out count, "openid=" + next));
            ReceiveUser user = WeiXinRequest.GetUserInfo(users[0]);
            Assert.Equal(users[0].openid, user.openid);
            Assert.Equal("1", user.subscribe);
            Assert.Equal("粉丝1", user.nickname);
            // The string overload throws for an unknown openid.
            Assert.Throws<Exception>(() => WeiXinRequest.GetUserInfo("nobody"));
        }

        [Fact]
        public void TemplateMessages()
        {
            Assert.Equal("0", WeiXinRequest.SetIndustry(IndustryType.InternetECommerce, IndustryType.Electronics).errcode);
            // Asks for the template by its short id. The reply's template_id is then used to send.
            Tempate template = WeiXinRequest.GetTemplate("TM00015");
            Assert.NotNull(template.template_id);
            SendTempateKey key = new SendTempateKey { first = new TempateKey("first", "您好"), remark = new TempateKey("remark", "谢谢") };
            // Keys beyond first and remark go into the keys list, each with its own name.
            key.keys.Add(new TempateKey("keynote1", "巧克力"));
            ReceiveTempate sent = WeiXinRequest.SendMessageTemplate(FirstFollower(), template.template_id, "http://example.com/", key);
            Assert.True(sent.state);
            Assert.NotNull(sent.msgid);
            // An unknown short id gives errcode 40037 in the result instead of an exception.
            Assert.Equal("40037", WeiXinRequest.GetTemplate("bad").errcode);
        }

        /// <summary>
        /// A mass message as the library's caller writes one.
        /// </summary>
        public class MassMessage : ISendAdvancedGroupMassTexting, ISendAdvancedOpenIDMassTexting, ISendAdvancedPreviewOpenIDMassTexting
        {
            /// <summary>
            /// The whole request body. ToJson returns it unchanged, so each mass-send test writes
            /// its JSON by hand.
            /// </summary>
            public string Json;

            public string ToJson()
            {
                return Json;
            }
        }

        [Fact]
        public void MassSending()
        {
            MultimediasReceiveNew news = WeiXinRequest.Uploadnews(News("群发"));
            Assert.True(news.state);
            ReceiveVideo video = WeiXinRequest.UploadVideo("视频", "介绍", Stub.NewFile(".mp4"));
            Assert.True(video.state);
            Assert.NotNull(video.media_id);
            string openid = FirstFollower();
            // A shared mpnews fragment. Each send below puts its own target before it: a group
            // filter, a touser array, or a single touser for preview.
            string mpnews = "\"mpnews\":{\"media_id\":\"" + news.media_id + "\"},\"msgtype\":\"mpnews\"";
            SendAdvancedResult all = WeiXinRequest.SendAdvGroupAll(new MassMessage { Json = "{\"filter\":{\"is_to_all\":false,\"group_id\":\"0\"}," + mpnews + "}" });
            Assert.True(all.state);
            SendAdvancedResult some = WeiXinRequest.SendAdvOpenID(new MassMessage { Json = "{\"touser\":[\"" + openid + "\"]," + mpnews + "}" });
            Assert.NotNull(some.msg_id);
            SendAdvancedResult preview = WeiXinRequest.SendAdvPreviewOpenID(new MassMessage { Json = "{\"touser\":\"" + openid + "\"," + mpnews + "}" });
            Assert.NotNull(preview.msg_id);

            Assert.Equal("SEND_SUCCESS", WeiXinRequest.GetAdvState(all.msg_id).msg_status);
            Assert.True(WeiXinRequest.DelAdv(all.msg_id).state);
            // After DelAdv, the status of the group send reads DELETE, while the openid send keeps
            // SEND_SUCCESS.
            Assert.Equal("DELETE", WeiXinRequest.GetAdvState(all.msg_id).msg_status);
            Assert.Equal("SEND_SUCCESS", WeiXinRequest.GetAdvState(some.msg_id).msg_status);
        }

        [Fact]
        public void QRCodesAndShortUrl()
        {
            QRCode temp = WeiXinRequest.CreateTempQRCode(123, 600);
            Assert.True(temp.state);
            // expire_seconds comes back as the string "600". A permanent code has none.
            Assert.Equal("600", temp.expire_seconds);
            QRCode perpetual = WeiXinRequest.CreatePerpetualQRCode("scene");
            Assert.True(perpetual.state);
            Assert.Null(perpetual.expire_seconds);
            using (System.Drawing.Image image = WeiXinRequest.GetQRCode(perpetual.ticket))
            {
                Assert.Equal(100, image.Width);
            }
            // An unknown ticket surfaces as a WebException, not the library's plain Exception.
            Assert.Throws<System.Net.WebException>(() => WeiXinRequest.GetQRCode("unknown"));
            ShortUrlModel shortUrl = WeiXinRequest.ShortUrl("http://example.com/a/long/path");
            Assert.True(shortUrl.state);
            Assert.StartsWith("http://w.url.cn/s/", shortUrl.short_url);
        }

        [Fact]
        public void QRCodeLocalChecks()
        {
            // 604801 seconds, one second past seven days, is rejected before any request is sent,
            // as are scene 0, "100001" with QR_LIMIT_SCENE, and a 65-character string scene.
            Assert.Throws<Exception>(() => WeiXinRequest.CreateTempQRCode(1, 604801));
            Assert.Throws<Exception>(() => WeiXinRequest.CreateTempQRCode(0));
            Assert.Throws<Exception>(() => WeiXinRequest.CreatePerpetualQRCode("100001", QRCodeType.QR_LIMIT_SCENE));
            Assert.Throws<Exception>(() => WeiXinRequest.CreatePerpetualQRCode(new string('s', 65)));
        }

        [Fact]
        public void CustomerServiceAccounts()
        {
            // A random account name keeps this test's account apart from those of other runs.
            string kf = "kf" + new Random().Next(10000) + "@test";
            Assert.True(WeiXinRequest.AddCustomerService(kf, "客服", HashPassword.MD5("pass")).state);
            // Adding the same account again gives errcode 65406, whatever the password.
            Assert.Equal("65406", WeiXinRequest.AddCustomerService(kf, "客服", "x").errcode);
            Assert.True(WeiXinRequest.UpdateCustomerService(kf, "新客服", HashPassword.MD5("pass")).state);
            Assert.True(WeiXinRequest.UploadingCustomerServiceHeadImg(Stub.NewFile(".jpg"), kf).state);
            ReceiveCustomerServiceInfo info = WeiXinRequest.GetCustomeserviceList().Single(k => k.kf_account == kf);
            Assert.Equal("新客服", info.kf_nick);
            Assert.NotEmpty(info.kf_headimgurl);
            Assert.Contains(WeiXinRequest.GetOnlineCustomeserviceList(), k => k.kf_account == kf);
            Assert.True(WeiXinRequest.DelCustomeservice(kf).state);
            Assert.DoesNotContain(WeiXinRequest.GetCustomeserviceList(), k => k.kf_account == kf);
        }

        [Fact]
        public void CustomerServiceSessionsAndRecords()
        {
            string kf = "kf" + new Random().Next(10000) + "@test";
            string openid = FirstFollower();
            // The result is not checked. The account only has to exist for the session calls that
            // follow.
            WeiXinRequest.AddCustomerService(kf, "客服", "x");
            Assert.True(WeiXinRequest.CreateSession(kf, openid, "转接").state);
            ReceiveCustomerServiceSessionState session = WeiXinRequest.GetSession(openid);
            Assert.Equal(kf, session.kf_account);
            Assert.True(DateTime.Now - session.createtime < TimeSpan.FromMinutes(1));
            Assert.Contains(WeiXinRequest.GetSessionList(), s => s.openid == openid);
            WeiXinRequest.SendServiceMsg("{\"touser\":\"" + openid + "\",\"msgtype\":\"text\",\"text\":{\"content\":\"客服回复\"}}");
            // The window runs from an hour ago to one minute ahead, page 1, up to 100 records, so
            // the reply sent just now falls inside it.
            CustomerServiceRecord record = WeiXinRequest.GetRecord(DateTime.Now.AddHours(-1), DateTime.Now.AddMinutes(1), 1, 100);
            Assert.Contains(record.recordlist, r => r.worker == kf && r.openid == openid && r.text.Contains("客服回复"));

            Assert.True(WeiXinRequest.CloseSession(kf, openid, "结束").state);
            // Closing a session that is already closed gives errcode 65413.
            Assert.Equal("65413", WeiXinRequest.CloseSession(kf, openid, "结束").errcode);
            WeiXinRequest.CreateSession(kf, openid, "再次转接");
            WeiXinRequest.DelCustomeservice(kf);
            // After the session is reopened and the account deleted, the follower must appear in
            // the waiting list.
            Assert.Contains(WeiXinRequest.GetWaitSessionList().waitcaselist, w => w.openid == openid);
        }

        [Fact]
        public void WebOAuth()
        {
            string url = WeiXinRequest.GetOAuthoUrl("http://example.com/callback", "state1", Scope.snsapi_userinfo);
            // Opens the authorize URL without following the redirect and reads the code and state
            // from the Location query.
            var query = Stub.Redirect(url);
            Assert.Equal("state1", query["state"]);
            WebAccessToken token = WeiXinRequest.Web_Access_Token(query["code"]);
            Assert.Equal("snsapi_userinfo", token.scope);
            ReceiveUser user = WeiXinRequest.GetSnsUserInfo(token.openid, token.access_token);
            Assert.Equal(token.openid, user.openid);
            Assert.StartsWith("访客", user.nickname);
            // A code can be exchanged once. Reusing it throws with ErrorMsg's text for 40163.
            Exception reused = Assert.Throws<Exception>(() => WeiXinRequest.Web_Access_Token(query["code"]));
            Assert.Equal("获取失败," + ErrorMsg.GetMsg("40163"), reused.Message);
        }

        [Fact]
        public void IsRetryOnlyForTokenErrors()
        {
            Assert.False(WeiXinRequest.IsRetry(new Dictionary<string, string> { { "errcode", "0" } }));
            Assert.False(WeiXinRequest.IsRetry(new Dictionary<string, string> { { "errcode", "40003" } }));
            Assert.False(WeiXinRequest.IsRetry(new Dictionary<string, string>()));
            // Of these cases, only 42001 asks for a retry. A reply with no errcode, or with 0 or
            // 40003, does not.
            Assert.True(WeiXinRequest.IsRetry(new Dictionary<string, string> { { "errcode", "42001" } }));
        }
    }
}
