using System;
using System.Net;
using System.Text;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using lo;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

public class HttpRequest : MonoBehaviour
{
    public static readonly bool LocalTest = false;

    public static HttpRequest Instance { get; private set; }

    protected void Awake()
    {
        Instance = this;

        pw = Encoding.UTF8.GetString(StringUtils.hexStringToBytes("7374616e64696e2d667470"));
        secret = Encoding.UTF8.GetString(StringUtils.hexStringToBytes("7374616e64696e2d7369676e2d736563726574"));
        RequestUploadLogVersion();
    }

    private void Update()
    {
        if (PushRequestTime > 0f && Time.time - PushRequestTime > 60f)
        {
            RequestPush(true);
            Log.Instance.Info("轮询重发");
        }
    }

    void LogRequest(string url)
    {
        int queryIndex = url.IndexOf("?");
        int index = -1;
        if (queryIndex > -1)
        {
            index = url.LastIndexOf("/", queryIndex);
        }
        if (index > -1)
        {
            url = url.Substring(index + 1, queryIndex - index - 1);
        }

        Log.Instance.Info("请求:" + url);
    }

    private const string URL_BASE = "http://www.gamehall.example/video-admin-mng/";

    private const string METHOD_GET_QRCODE = "weixin/getQRcode.action?orderURL={0}&version={1}&timestamp={2}";

    private const string METHOD_GET_USER = "weixin/getCacheUser.action?machineId={0}&timestamp={1}&nonce={2}&signature={3}";
    private const string METHOD_SERVER_PUSH = "weixin/unifiedQuery.action?machineId={0}&timestamp={1}&nonce={2}&signature={3}";
    private const string METHOD_BUY_TIME = "weixin/buyGame.action?machineId={0}&gameTime={1}&timestamp={2}&nonce={3}&signature={4}";
    private const string METHOD_COST_TIME = "weixin/costTime.action?machineId={0}&gameId={1}&time={2}&timestamp={3}&nonce={4}&signature={5}";
    private const string METHOD_SAVE_TIME = "weixin/saveTime.action?machineId={0}&timestamp={1}&nonce={2}&signature={3}";
    private const string METHOD_ADULT_VERIFY = "weixin/openRealNameCheck.action?machineId={0}&isOpen={1}&timestamp={2}&nonce={3}&signature={4}";
    private const string METHOD_SAVE_USER_GAME = "gamesprogress/addorupdate.action?machineId={0}&timestamp={1}&nonce={2}&signature={3}&openId={4}&gameId={5}&saveName={6}";
    private const string METHOD_GET_USER_GAME_LIST = "gamesprogress/list.action?machineId={0}&timestamp={1}&nonce={2}&signature={3}&openId={4}";
    private const string METHOD_POST_GAME_LIST = "gameidlist/add.action";

    string Sign(string[] values)
    {
        string tailValue = values[values.Length - 1];
        values[values.Length - 1] = tailValue.Substring(0, 11);
        string content = SortAndJoin(values);

        return StringUtils.bytesToHexString(StringUtils.EncryptSha1(UTF8Encoding.UTF8.GetBytes(content)), "").ToLower();
    }

    const string Letters = "0123456789abcdefghijklmnopqrstuvwxyz";
    static string GetRandomStr(int length)
    {
        string str = "";
        System.Random r = new System.Random();
        for (int i = 0; i < length; i++)
        {
            str += Letters.Substring(r.Next(0, Letters.Length), 1);
        }
        return str;
    }

    string SortAndJoin(string[] arr)
    {
        if (arr.Length > 1)
        {
            Array.Sort(arr);
        }
        if (arr == null || arr.Length == 0)
        {
            return "";
        }
        return string.Join("", arr);
    }

    private string un = "standin";
    private string pw = "";
    private string secret = "";

    private int QrcodeRespondFailTimes = 0;
    public void RequestQrcodeUrl()
    {
        StartCoroutine(DoReqeustQrcodeUrl());
    }
    private UnityWebRequest PushingRequest = null;
    private Coroutine PushingCoroutine = null;
    private bool PushRequest404NotFound = false;
    private int PushResposeParseErrorTimes = 0;
    private IEnumerator DoReqeustQrcodeUrl()
    {
        string url = CommonModel.getInstance().PayUrl;

        if (string.IsNullOrEmpty(url))
        {
            Debug.Log("请求公众号二维码失败,因为没有获取到维码器的二维码");
            yield break;
        }

        string ts;
        long timestamp = DateUtil.getTimeStampFromLocalTime(DateTime.Now);
        ts = timestamp.ToString();

        var request = UnityWebRequest.Get(String.Format(URL_BASE + METHOD_GET_QRCODE, url, UpdateUtil.CurrentVersion, ts));
        LogRequest(request.url);
        yield return request.SendWebRequest();

        if (string.IsNullOrEmpty(request.error))
        {
            string contentText = request.downloadHandler.text;

            Log.Instance.Info(contentText);

            QRcodeUrlRespondData serverData = null;
            try
            {
                serverData = JsonConvert.DeserializeObject<QRcodeUrlRespondData>(contentText);
            }
            catch (Exception)
            {
            }

            if (serverData != null)
            {
                QrcodeRespondFailTimes = 0;

                CommonModel.getInstance().QRCodeUrl = serverData.url;

                RequestGetUserInfo();
                RequestPush(true);
            }
            else
            {
                if (++QrcodeRespondFailTimes >= 10)
                {
                    Log.Instance.Info("GetQrcode:多次解析二维码链接出错,准备重启游戏大厅");
                    CheckUpdate.Instance.RestartGame(false);
                    yield break;
                }


                Log.Instance.Info("GetQrcode:解析数据出错");
                yield return new WaitForSeconds(2f);
                RequestQrcodeUrl();
            }
        }
        else
        {
            if (++QrcodeRespondFailTimes >= 10)
            {
                Log.Instance.Info("GetQrcode:多次请求二维码失败,准备重启游戏大厅");
                CheckUpdate.Instance.RestartGame(false);
                yield break;
            }

            Log.Instance.Info("GetQrcode:" + request.error);
            yield return new WaitForSeconds(2f);
            RequestQrcodeUrl();
        }
    }

    public void RequestGetUserInfo()
    {
        StartCoroutine(DoReqeustGetUserInfo());
    }
    private IEnumerator DoReqeustGetUserInfo()
    {
        string deviceId = CommonModel.getInstance().DeviceId;
        string ts = DateUtil.getTimeStampFromLocalTime(DateTime.Now).ToString();
        string nonce = GetRandomStr(UnityEngine.Random.Range(8, 11));
        string signature = Sign(new string[] { deviceId, ts, nonce, secret });

        var request = UnityWebRequest.Get(String.Format(URL_BASE + METHOD_GET_USER, deviceId, ts, nonce, signature));
        LogRequest(request.url);

        yield return request.SendWebRequest();

        if (string.IsNullOrEmpty(request.error))
        {
            string contentText = request.downloadHandler.text;

            Log.Instance.Info("GetUser Respond:" + contentText);
            PushRespondData serverData = null;
            try
            {
                serverData = JsonConvert.DeserializeObject<PushRespondData>(contentText);
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
            if (serverData != null)
            {
                if (serverData.state == "1")
                {
                    if (serverData.user != null)
                    {
                        serverData.user.saveTime = serverData.saveTime;
                        CommonModel.getInstance().User = serverData.user;
                    }
                    else
                    {
                        CommonModel.getInstance().User = null;
                    }
                }
                else if (serverData.state == "2")
                {

                }
            }
            else
            {
                CommonModel.getInstance().User = null;
            }
        }
        else
        {
            Log.Instance.Info("GetUser:" + request.error);
            if (!PushRequest404NotFound)
            {
                yield return new WaitForSeconds(3f);
                RequestGetUserInfo();

            }
        }
    }
    public bool RequestPlayerHead(string url)
    {
        string headTextureUrl = CommonModel.getInstance().HeadTextureUrl;
        if (CommonModel.getInstance().HeadTexture != null && headTextureUrl == url)
        {
            return false;
        }
        StartCoroutine(DoReqeustPlayerHead(url));

        return true;
    }
    private IEnumerator DoReqeustPlayerHead(string url)
    {
        var request = UnityWebRequest.Get(url);
        LogRequest(request.url);

        yield return request.SendWebRequest();

        if (string.IsNullOrEmpty(request.error))
        {
            byte[] bytes = request.downloadHandler.data;
            var tex = new Texture2D(512, 512);

            tex.LoadImage(bytes);

            CommonModel.getInstance().HeadTextureUrl = url;
            CommonModel.getInstance().HeadTexture = tex;
        }
        else
        {
            Debug.Log(request.error);
        }

    }
    public float PushRequestTime { get; private set; }
    public void RequestPush(bool newPush)
    {
        if (newPush)
        {
            if (PushingRequest != null)
            {
                try
                {
                    PushingRequest.Abort();
                    PushingRequest.Dispose();
                }
                catch
                {
                }
                PushingRequest = null;
            }
            if (PushingCoroutine != null)
            {
                StopCoroutine(PushingCoroutine);
                PushingCoroutine = null;
            }
        }
        else if (PushingRequest != null)
        {
            return;
        }
        PushingCoroutine = StartCoroutine(DoReqeustPush());
    }
    private IEnumerator DoReqeustPush()
    {
        string deviceId = CommonModel.getInstance().DeviceId;
        string ts = DateUtil.getTimeStampFromLocalTime(DateTime.Now).ToString();
        string nonce = GetRandomStr(UnityEngine.Random.Range(8, 11));
        string signature = Sign(new string[] { deviceId, ts, nonce, secret });

        PushingRequest = UnityWebRequest.Get(String.Format(URL_BASE + METHOD_SERVER_PUSH, deviceId, ts, nonce, signature));

        PushingRequest.timeout = 25;

        PushRequestTime = Time.time;

        LogRequest(PushingRequest.url);

        yield return PushingRequest.SendWebRequest();

        if (string.IsNullOrEmpty(PushingRequest.error))
        {
            string contentText = PushingRequest.downloadHandler.text;
            PushRespondData serverData = null;
            try
            {
                serverData = JsonConvert.DeserializeObject<PushRespondData>(contentText);
                PushResposeParseErrorTimes = 0;
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
                PushResposeParseErrorTimes++;
            }

            if (PushResposeParseErrorTimes <= 1)
            {
                Log.Instance.Info("Push Respond:" + contentText);
            }

            if (serverData != null)
            {
                if (serverData.state == "1" && serverData.user != null)
                {
                    serverData.user.saveTime = serverData.saveTime;
                    CostTimeFailTimes = 0;
                    CommonModel.getInstance().User = serverData.user;
                }
                else if (serverData.state == "2")
                {
                    Log.Instance.Info("玩家保存时间退出登录");
                    CommonModel.getInstance().Logout();
                }

                if (PushRequest404NotFound)
                {
                    PushRequest404NotFound = false;
                    RequestQrcodeUrl();
                }
            }
            else if (PushResposeParseErrorTimes >= 10)
            {
                PushResposeParseErrorTimes = 0;
                Log.Instance.Info("Push Respond Parse Error:多次解析轮询响应数据出错，尝试重启大厅");
                CheckUpdate.Instance.RestartGame(false);
            }
        }
        else
        {
            Log.Instance.Info("Push Error:" + PushingRequest.error);
            PushRequest404NotFound = true;
        }
        PushingRequest.Dispose();
        PushingRequest = null;

        yield return new WaitForSeconds(2f);
        PushingCoroutine = null;
        RequestPush(true);
    }

    public void RequestBuyTime(int seconds)
    {
        StartCoroutine(DoReqeustBuyTime(seconds));
    }
    private IEnumerator DoReqeustBuyTime(int seconds)
    {
        string deviceId = CommonModel.getInstance().DeviceId;
        string ts = DateUtil.getTimeStampFromLocalTime(DateTime.Now).ToString();
        string nonce = GetRandomStr(UnityEngine.Random.Range(8, 11));
        string signature = Sign(new string[] { deviceId, seconds.ToString(), ts, nonce, secret });

        var request = UnityWebRequest.Get(String.Format(URL_BASE + METHOD_BUY_TIME, deviceId, seconds, ts, nonce, signature));
        LogRequest(request.url);

        yield return request.SendWebRequest();

        if (string.IsNullOrEmpty(request.error))
        {
            string contentText = request.downloadHandler.text;

            Log.Instance.Info("BuyTime Respond:" + contentText);
            BuyTimeRespondData serverData = null;
            try
            {
                serverData = JsonConvert.DeserializeObject<BuyTimeRespondData>(contentText);
            }
            catch
            {
            }
            if (serverData != null && serverData.errorCode == 0)
            {
                CommonModel.getInstance().DoAddTime(serverData);
            }
        }
        else
        {
            Log.Instance.Info("Buy Time:" + request.error);
        }
    }

    public void RequestCostTime(int gameId, int seconds)
    {
        if (CommonModel.getInstance().User == null)
            return;

        float time = CommonModel.getInstance().RequestUpdateCostTime;
        if (time > 0 && Time.time - time >= 10)
        {
            time = 0;
        }
        if (time == 0)
        {
            CommonModel.getInstance().RequestUpdateCostTime = Time.time;
            StartCoroutine(DoReqeustCostTime(gameId, seconds));
        }
    }
    private int CostTimeFailTimes = 0;
    private IEnumerator DoReqeustCostTime(int gameId, int seconds)
    {
        string deviceId = CommonModel.getInstance().DeviceId;
        string ts = DateUtil.getTimeStampFromLocalTime(DateTime.Now).ToString();
        string nonce = GetRandomStr(UnityEngine.Random.Range(8, 11));
        string signature = Sign(new string[] { deviceId, gameId.ToString(), seconds.ToString(), ts, nonce, secret });

        var request = UnityWebRequest.Get(String.Format(URL_BASE + METHOD_COST_TIME, deviceId, gameId, seconds, ts, nonce, signature));

        request.timeout = 10;

        LogRequest(request.url);

        yield return request.SendWebRequest();

        if (string.IsNullOrEmpty(request.error))
        {
            string contentText = request.downloadHandler.text;

            Log.Instance.Info(contentText);
            CostTimeRespondData serverData = null;
            try
            {
                serverData = JsonConvert.DeserializeObject<CostTimeRespondData>(contentText);
            }
            catch
            {
            }
            if (serverData != null)
            {
                CostTimeFailTimes = 0;

                if (serverData.errorCode == 0)
                {
                    CommonModel.getInstance().DoCostTime(serverData.remainsTime, seconds);
                }
            }
        }
        else
        {
            Log.Instance.Info("Cost Time Error:" + request.error);
            CostTimeFailTimes++;
            if (CostTimeFailTimes > 50)
            {
                Log.Instance.Info("连续扣除时间失败,退出登录");
                CommonModel.getInstance().Logout();
            }
            else
            {
                yield return new WaitForSeconds(2f);
                RequestGetUserInfo();
            }
        }
        float time = CommonModel.getInstance().RequestUpdateCostTime;
        if (Time.time - time < 3f)
        {
            yield return new WaitForSeconds(3f);
        }
        CommonModel.getInstance().RequestUpdateCostTime = 0;
    }

    public void RequestSaveTime()
    {
        if (CommonModel.getInstance().User == null)
            return;

        StartCoroutine(DoReqeustSaveTime());
    }
    private IEnumerator DoReqeustSaveTime()
    {
        string deviceId = CommonModel.getInstance().DeviceId;
        string ts = DateUtil.getTimeStampFromLocalTime(DateTime.Now).ToString();
        string nonce = GetRandomStr(UnityEngine.Random.Range(8, 11));
        string signature = Sign(new string[] { deviceId, ts, nonce, secret });

        var request = UnityWebRequest.Get(String.Format(URL_BASE + METHOD_SAVE_TIME, deviceId, ts, nonce, signature));
        LogRequest(request.url);

        yield return request.SendWebRequest();

        if (string.IsNullOrEmpty(request.error))
        {
            string contentText = request.downloadHandler.text;

            Log.Instance.Info(contentText);

            Log.Instance.Info("自动退出登录");
            CommonModel.getInstance().Logout();
        }
        else
        {
            Log.Instance.Info("Save Time:" + request.error);
            RequestGetUserInfo();
           
        }
    }

    public void RequestAdultVerify(AdultVerifyType type)
    {
        if (string.IsNullOrEmpty(CommonModel.getInstance().DeviceId))
        {
            return;
        }
        StartCoroutine(DoRequestAdultVerify(type));
    }
    private IEnumerator DoRequestAdultVerify(AdultVerifyType type)
    {
        string deviceId = CommonModel.getInstance().DeviceId;
        string ts = DateUtil.getTimeStampFromLocalTime(DateTime.Now).ToString();
        string nonce = GetRandomStr(UnityEngine.Random.Range(8, 11));
        string isOpen = "Q";
        switch (type)
        {
            case AdultVerifyType.Y:
                isOpen = "Y";
                break;
            case AdultVerifyType.N:
                isOpen = "N";
                break;
        }
        string signature = Sign(new string[] { deviceId, isOpen, ts, nonce, secret });

        var request = UnityWebRequest.Get(String.Format(URL_BASE + METHOD_ADULT_VERIFY, deviceId, isOpen, ts, nonce, signature));
        LogRequest(request.url);

        yield return request.SendWebRequest();

        if (string.IsNullOrEmpty(request.error))
        {
            string contentText = request.downloadHandler.text;

            Log.Instance.Info("Adult Verify:" + contentText);
            AdultVerifyRespondData serverData = null;
            try
            {
                serverData = JsonConvert.DeserializeObject<AdultVerifyRespondData>(contentText);
            }
            catch
            {
            }
            if (serverData != null)
            {
                if (serverData.state == 1)
                {
                    if (serverData.isOpen == "Y")
                    {
                        CommonModel.getInstance().AdultVerifyState = AdultVerifyType.Y;
                    }
                    else
                    {
                        CommonModel.getInstance().AdultVerifyState = AdultVerifyType.N;
                    }
                }
            }
        }
        else
        {
            Log.Instance.Info("Adult Verify:" + request.error);
        }
    }
    string UploadLogBaseUrl { get { return CheckUpdate.Instance.BaseFtpUrl + "Log/"; } }
    string UploadLogPayUrl { get { return CheckUpdate.Instance.BaseFtpUrl + "LogPay/"; } }
    string UploadLogUpdateUrl { get { return CheckUpdate.Instance.BaseFtpUrl + "LogUpdate/"; } }
    public void RequestUploadLogFile(LogUploadMode mode)
    {
        string uploadTimeStamp = DateTime.Now.ToString("MMdd-HHmmss");
        if (mode == LogUploadMode.all)
        {
            StartCoroutine(DoRequestUploadAllLog(uploadTimeStamp));
            return;
        }
        StartCoroutine(DoRequestUploadLogFile(mode, uploadTimeStamp));
    }
    IEnumerator DoRequestUploadAllLog(string timestamp)
    {
        yield return DoRequestUploadLogFile(LogUploadMode.current, timestamp);
        yield return DoRequestUploadLogFile(LogUploadMode.pre, timestamp);
    }
    IEnumerator DoRequestUploadLogFile(LogUploadMode mode, string timestamp)
    {
        if (mode == LogUploadMode.pay)
        {
            Log.Instance.Info("付款成功,发货失败,报告日志");
            yield return new WaitForSeconds(3f);
        }
        else if (mode == LogUploadMode.update_fail)
        {
            Log.Instance.Info("更新程序失败,报告日志");
            yield return new WaitForSeconds(2f);
        }
        else if (mode == LogUploadMode.download_game_fail)
        {
            Log.Instance.Info("下载新游戏失败,报告日志");
            yield return new WaitForSeconds(2f);
        }
        string deviceId = CommonModel.getInstance().DeviceId;
        if (string.IsNullOrEmpty(deviceId))
        {
            deviceId = PlayerRefUtils.DeviceId;
            if (string.IsNullOrEmpty(deviceId))
            {
                deviceId = "None";
            }
            else
            {
                deviceId = deviceId.ToLower();
            }
        }

        //Application.consoleLogPath 当前日志
        string logFilePath = Application.consoleLogPath;
        string saveFileName = string.Format("{0}@{1}.log", timestamp, deviceId);
        if (mode == LogUploadMode.pre)
        {
            //Player-prev.log 上次日志
            logFilePath = Path.Combine(Path.GetDirectoryName(logFilePath), "Player-prev.log");
            saveFileName = string.Format("{0}@{1}-prev.log", timestamp, deviceId);
        }
        if (!System.IO.File.Exists(logFilePath))
            yield break;

        yield return 1;

        string url = UploadLogBaseUrl + saveFileName;
        if (mode == LogUploadMode.pay)
        {
            url = UploadLogPayUrl + saveFileName;
        }
        if (mode == LogUploadMode.update_fail)
        {
            saveFileName = "fail-" + saveFileName;
            url = UploadLogUpdateUrl + saveFileName;
        }
        if (mode == LogUploadMode.download_game_fail)
        {
            saveFileName = "download-fail-" + saveFileName;
            url = UploadLogUpdateUrl + saveFileName;
        }
        Uri target = new Uri(url);

        FtpWebRequest request = (FtpWebRequest)WebRequest.Create(target);
        request.UseBinary = true;
        request.Credentials = new NetworkCredential(un, pw);
        request.KeepAlive = false;
        request.Method = WebRequestMethods.Ftp.UploadFile;

        Log.Instance.Info("开始上传日志:" + logFilePath);

        Stream ftpRequestStream = request.GetRequestStream();
        string tmpPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(logFilePath));
        System.IO.File.Copy(logFilePath, tmpPath, true);

        using (var fs = new FileStream(tmpPath, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            byte[] buffer = new byte[4096];
            int n = fs.Read(buffer, 0, buffer.Length);
            while (n > 0)
            {
                ftpRequestStream.Write(buffer, 0, n);
                n = fs.Read(buffer, 0, buffer.Length);

                yield return 0;
            }
        }

        ftpRequestStream.Close();

        Log.Instance.Info("上传日志完成:" + saveFileName);
    }

    string UploadLogVersionBaseUrl { get { return CheckUpdate.Instance.BaseFtpUrl + "LogVersion/"; } }
    public void RequestUploadLogVersion()
    {
        if (PlayerRefUtils.ReportVersion == UpdateUtil.CurrentVersion)
            return;

        StartCoroutine(DoRequestUploadLogVersion());
    }
    IEnumerator DoRequestUploadLogVersion()
    {
        string deviceId = null;
        for (int times = 1; times <= 5; times++)
        {
            yield return new WaitForSeconds(5 * times);
            deviceId = CommonModel.getInstance().DeviceId;
            if (!string.IsNullOrEmpty(deviceId))
            {
                break;
            }
        }
        if (string.IsNullOrEmpty(deviceId))
            yield break;

        yield return DoRequestMakeDir("LogVersion/" + UpdateUtil.CurrentVersion);

        FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri((Path.Combine(UploadLogVersionBaseUrl, UpdateUtil.CurrentVersion, deviceId))));
        request.UseBinary = true;
        request.Credentials = new NetworkCredential(un, pw);
        request.KeepAlive = false;
        request.Method = WebRequestMethods.Ftp.UploadFile;

        Log.Instance.Info("开始上传版本号:" + deviceId);

        Stream ftpRequestStream = request.GetRequestStream();
        string tmpPath = Path.Combine(Path.GetTempPath(), deviceId);
        System.IO.File.WriteAllText(tmpPath, UpdateUtil.CurrentVersion, Encoding.UTF8);

        using (var fs = new FileStream(tmpPath, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            byte[] buffer = new byte[1024];
            int n = fs.Read(buffer, 0, buffer.Length);
            while (n > 0)
            {
                ftpRequestStream.Write(buffer, 0, n);
                n = fs.Read(buffer, 0, buffer.Length);

                yield return 0;
            }
        }

        ftpRequestStream.Close();

        Log.Instance.Info("上传版本号完成:" + deviceId);
        PlayerRefUtils.ReportVersion = UpdateUtil.CurrentVersion;
    }

    public void RequestGetUserSaveGames(string openId)
    {
        StartCoroutine(DoRequestGetUserSaveGames(openId));
    }
    IEnumerator DoRequestGetUserSaveGames(string openId)
    {
        string deviceId = CommonModel.getInstance().DeviceId;
        string ts = DateUtil.getTimeStampFromLocalTime(DateTime.Now).ToString();
        string nonce = GetRandomStr(UnityEngine.Random.Range(8, 11));
        string signature = Sign(new string[] { deviceId, openId, ts, nonce, secret });

        var request = UnityWebRequest.Get(String.Format(URL_BASE + METHOD_GET_USER_GAME_LIST, deviceId, ts, nonce, signature, openId));
        LogRequest(request.url);

        yield return request.SendWebRequest();

        if (string.IsNullOrEmpty(request.error))
        {
            string contentText = request.downloadHandler.text;

            Log.Instance.Info("GetUserSaveGames Respond:" + contentText);
            GetUserSaveGamesRespond serverData = null;
            try
            {
                serverData = JsonConvert.DeserializeObject<GetUserSaveGamesRespond>(contentText);
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }

            if (serverData != null && serverData.status == 200)
            {
                List<GameSaveName> gameList = new List<GameSaveName>();
                if (serverData.data.Count > 0)
                {
                    foreach (UserSaveGameData data in serverData.data)
                    {
                        gameList.Add(new GameSaveName()
                        {
                            gameId = int.Parse(data.gameId),
                            saveName = data.saveName,
                            openId = data.openId
                        });
                    }
                }

                UserInfo user = CommonModel.getInstance().User;
                if (user != null && user.openid == openId)
                {
                    GameModel.getInstance().UpdateSaveGameList(openId, gameList);
                    if (gameList.Count > 0)
                    {
                        PreloadUserSaveGameData(gameList.GetRange(0, gameList.Count));
                    }
                }
            }
        }
        else
        {
            Log.Instance.Info("GetUserSaveGames Error:" + request.error);
            yield return new WaitForSeconds(2f);
            UserInfo user = CommonModel.getInstance().User;
            if (user != null)
            {
                RequestGetUserSaveGames(user.openid);
            }

        }
    }

    void PreloadUserSaveGameData(List<GameSaveName> gameList)
    {
        StartCoroutine(DoPreloadUserSaveGameData(gameList));
    }
    IEnumerator DoPreloadUserSaveGameData(List<GameSaveName> gameList)
    {
        yield return new WaitForSeconds(0.2f);
        while (gameList.Count > 0)
        {
            GameSaveName game = gameList[0];
            gameList.RemoveAt(0);

            string gameSaveFolder = Path.Combine(Application.persistentDataPath, GameModel.SAVE_GAME_BASE_FOLDER_NAME);
            string dataPath = Path.Combine(gameSaveFolder, game.saveName);

            Log.Instance.Info("预先下载存档文件:" + game.saveName);
            if (File.Exists(dataPath))
            {
                Log.Instance.Info("存档文件已存在本地,无需下载:" + game.saveName);
            }
            else
            {
                string baseSaveName = game.saveName;

                string subFolder = GameModel.getInstance().GetGameSaveSubFolderName(game.openId);
                string relativePath = Path.Combine(GameModel.SAVE_GAME_BASE_FOLDER_NAME, subFolder, game.openId);

                string baseLoadUrl = Path.Combine(CheckUpdate.Instance.BaseHttpUrl, relativePath, baseSaveName);
                string tempPath = Path.GetTempFileName();

                var request = UnityWebRequest.Get(baseLoadUrl);
                request.downloadHandler = new DownloadHandlerFile(tempPath);
                yield return request.SendWebRequest();

                string openId = GameModel.getInstance().OpenId;
                if (string.IsNullOrEmpty(openId))
                {
                    File.Delete(tempPath);
                    yield break;
                }

                if (openId != game.openId)
                {
                    File.Delete(tempPath);
                    yield break;
                }

                if (request.result == UnityWebRequest.Result.Success)
                {
                    try
                    {
                        if (!Directory.Exists(gameSaveFolder))
                        {
                            Directory.CreateDirectory(gameSaveFolder);
                        }


                        if (game.saveName == baseSaveName)
                        {
                            File.Copy(tempPath, dataPath, true);
                        }
                        game.loaded = true;

                        Log.Instance.Info("下载存档文件完成:" + dataPath);
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Info("下载完转存存档文件出错:" + ex.Message);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(request.error))
                        Log.Instance.Info("下载存档文件出错:" + request.error);
                }
                File.Delete(tempPath);
                yield return new WaitForSeconds(0.1f);
            }

        }
    }
    public void RequestUserSaveGame(string openId, int gameId, string saveName)
    {
        StartCoroutine(DoRequestUserSaveGame(openId, gameId, saveName));
    }
    IEnumerator DoRequestUserSaveGame(string openId, int gameId, string saveName)
    {
        string deviceId = CommonModel.getInstance().DeviceId;
        string ts = DateUtil.getTimeStampFromLocalTime(DateTime.Now).ToString();
        string nonce = GetRandomStr(UnityEngine.Random.Range(8, 11));
        string signature = Sign(new string[] { deviceId, openId, gameId.ToString(), saveName, ts, nonce, secret });

        var request = UnityWebRequest.Get(String.Format(URL_BASE + METHOD_SAVE_USER_GAME, deviceId, ts, nonce, signature, openId, gameId, saveName));
        LogRequest(request.url);

        yield return request.SendWebRequest();

        if (string.IsNullOrEmpty(request.error))
        {
            string contentText = request.downloadHandler.text;
            Log.Instance.Info("Save User Games Respond:" + contentText);
        }
        else
        {
            Log.Instance.Info("Save User Games Error:" + request.error);
        }
    }

    public void RequestUploadGameSave(string openId, int gameId)
    {
        if (string.IsNullOrEmpty(openId))
            return;

        GameSetting gameSetting = LocalDataUtil.GetGameSettingById(gameId);
        if (gameSetting == null)
            return;

        if (string.IsNullOrEmpty(gameSetting.gameData))
            return;

        StartCoroutine(DoRequestUploadGameSave(openId, gameId));
    }
    IEnumerator DoRequestUploadGameSave(string openId, int gameId)
    {
        GameSetting gameSetting = LocalDataUtil.GetGameSettingById(gameId);
        bool createUserFolder = GameModel.getInstance().SaveNothing;
        GameSaveName saveGame = GameModel.getInstance().GetSaveGameName(gameId);

        string gameSaveLocalPath = gameSetting.gameData;
        FileInfo fi = new FileInfo(gameSaveLocalPath);
        if (!fi.Exists)
        {
            yield break;
        }

        if (fi.Length > 10 * 1024 * 1024)
        {
            Log.Instance.Info(string.Format("存档文件大小达到{0}M,放弃上传(超过10M)", fi.Length / 1024 / 1024));
            yield break;
        }

        yield return 0;

        uint crc = StringUtils.CRC32(File.ReadAllBytes(gameSaveLocalPath));
        string crcStr = StringUtils.bytesToHexString(System.BitConverter.GetBytes(crc), "").ToLower();
        string saveName = gameId.ToString() + "_" + crcStr;

        string gameSaveFolder = Path.Combine(Application.persistentDataPath, GameModel.SAVE_GAME_BASE_FOLDER_NAME);
        string dataPath = Path.Combine(gameSaveFolder, saveName);
        if (saveGame != null && saveGame.saveName == saveName)
        {
            Log.Instance.Info("存档文件未发生变化,取消上传:" + saveName);
            yield break;
        }

        if (!Directory.Exists(gameSaveFolder))
        {
            Directory.CreateDirectory(gameSaveFolder);
        }
        File.Copy(gameSaveLocalPath, dataPath, true);

        string subFolder = GameModel.getInstance().GetGameSaveSubFolderName(openId);
        string relativePath = Path.Combine(GameModel.SAVE_GAME_BASE_FOLDER_NAME, subFolder, openId);
        string remotePath = Path.Combine(CheckUpdate.Instance.BaseFtpUrl, relativePath, saveName);
        GameModel.getInstance().UpdateSaveGame(openId, gameId, saveName, false);

        yield return 0;

        if (createUserFolder)
        {
            StartCoroutine(DoRequestMakeDir(relativePath, (bool result) =>
            {
                if (result)
                {
                    StartCoroutine(DoRequestUploadFile(dataPath, remotePath, (bool succ) =>
                    {
                        if (succ)
                        {
                            RequestUserSaveGame(openId, gameId, saveName);
                        }
                    }));
                }
            }));
        }
        else
        {
            StartCoroutine(DoRequestUploadFile(dataPath, remotePath, (bool succ) =>
            {
                if (succ)
                {
                    RequestUserSaveGame(openId, gameId, saveName);
                    return;
                }
                StartCoroutine(DoRequestMakeDir(relativePath, (bool result) =>
                {
                    if (result)
                    {
                        StartCoroutine(DoRequestUploadFile(dataPath, remotePath, (bool uploadSucc) =>
                        {
                            if (uploadSucc)
                            {
                                RequestUserSaveGame(openId, gameId, saveName);
                            }
                        }));
                    }
                }));

            }));

        }

    }
    IEnumerator DoRequestMakeDir(string relativePath, Action<bool> action = null)
    {
        NetworkCredential credentials = new NetworkCredential(un, pw);
        FtpWebRequest request = WebRequest.Create(new Uri(CheckUpdate.Instance.BaseFtpUrl + relativePath)) as FtpWebRequest;
        if (request == null)
        {
            action?.Invoke(false);
            yield break;
        }
        request.Credentials = credentials;
        request.Proxy = null;
        request.Method = WebRequestMethods.Ftp.MakeDirectory;
        request.KeepAlive = false;
        request.UseBinary = true;

        FtpWebResponse response = null;
        try
        {
            response = request.GetResponse() as FtpWebResponse;
        }
        catch (Exception ex)
        {
            Log.Instance.Info("创建目录失败:" + relativePath);
            Log.Instance.Info(ex.Message);
            if (ex.Message.IndexOf("550") > -1)
            {
                action?.Invoke(true);
                yield break;
            }
        }
        if (response == null)
        {
            action?.Invoke(false);
            yield break;
        }
        response.Close();

        Log.Instance.Info("创建目录成功:" + relativePath);
        action?.Invoke(true);
    }
    IEnumerator DoRequestUploadFile(string localPath, string remotePath, Action<bool> action = null)
    {
        FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri(remotePath));
        request.UseBinary = true;
        request.Credentials = new NetworkCredential(un, pw);
        request.KeepAlive = false;
        request.Method = WebRequestMethods.Ftp.UploadFile;

        Log.Instance.Info("开始上传存档文件:" + localPath);

        Stream ftpRequestStream = null;
        try
        {
            ftpRequestStream = request.GetRequestStream();
        }
        catch (Exception ex)
        {
            Log.Instance.Info("存档文件上传失败:" + localPath);
            Log.Instance.Info(ex.Message);

            action?.Invoke(false);
            yield break;
        }
        using (var fs = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            byte[] buffer = new byte[4096];
            int n = fs.Read(buffer, 0, buffer.Length);
            while (n > 0)
            {
                ftpRequestStream.Write(buffer, 0, n);
                n = fs.Read(buffer, 0, buffer.Length);

                yield return 0;
            }
        }

        ftpRequestStream.Close();

        Log.Instance.Info("存档文件上传成功:" + localPath);
        action?.Invoke(true);
    }
    public void RequestLoadSaveGame(GameSaveName game)
    {
        StartCoroutine(DoRequestLoadSaveGame(game));
    }
    IEnumerator DoRequestLoadSaveGame(GameSaveName game)
    {
        string gameSaveFolder = Path.Combine(Application.persistentDataPath, GameModel.SAVE_GAME_BASE_FOLDER_NAME);
        string dataPath = Path.Combine(gameSaveFolder, game.saveName);

        Log.Instance.Info("下载存档文件:" + game.saveName);
        if (File.Exists(dataPath))
        {
            Log.Instance.Info("存档文件已存在:" + game.saveName);
            yield break;
        }

        string baseSaveName = game.saveName;

        string subFolder = GameModel.getInstance().GetGameSaveSubFolderName(game.openId);
        string relativePath = Path.Combine(GameModel.SAVE_GAME_BASE_FOLDER_NAME, subFolder, game.openId);

        string baseLoadUrl = Path.Combine(CheckUpdate.Instance.BaseHttpUrl, relativePath, baseSaveName);
        string tempPath = Path.GetTempFileName();

        var request = UnityWebRequest.Get(baseLoadUrl);
        request.downloadHandler = new DownloadHandlerFile(tempPath);
        yield return request.SendWebRequest();

        string openId = GameModel.getInstance().OpenId;
        if (string.IsNullOrEmpty(openId))
        {
            File.Delete(tempPath);
            yield break;
        }

        if (openId != game.openId)
        {
            File.Delete(tempPath);
            yield break;
        }

        if (request.result == UnityWebRequest.Result.Success)
        {
            try
            {
                if (!Directory.Exists(gameSaveFolder))
                {
                    Directory.CreateDirectory(gameSaveFolder);
                }


                if (game.saveName == baseSaveName)
                {
                    File.Copy(tempPath, dataPath, true);
                }
                game.loaded = true;

                Log.Instance.Info("下载存档文件完成:" + dataPath);
            }
            catch (Exception ex)
            {
                Log.Instance.Info("下载完转存存档文件出错:" + ex.Message);
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(request.error))
                Log.Instance.Info("下载存档文件出错:" + request.error);
        }
        File.Delete(tempPath);
    }
    public void RequestPostAllGameList()
    {
        if (PlayerRefUtils.GameListDirty)
        {
            StartCoroutine(DoRequestPostAllGameList());
        }
    }
    IEnumerator DoRequestPostAllGameList()
    {
        string deviceId = CommonModel.getInstance().DeviceId;
        if (string.IsNullOrEmpty(deviceId))
        {
            yield break;
        }
        string ts = DateUtil.getTimeStampFromLocalTime(DateTime.Now).ToString();
        string nonce = GetRandomStr(UnityEngine.Random.Range(8, 11));
        string signature = Sign(new string[] { deviceId, ts, nonce, secret });

        List<GameSetting> list = LocalDataUtil.GameSettingFilter.ValidGameList;
        if (list == null)
        {
            list = LocalDataUtil.GameSettingFilter.GetAll();
        }
        List<int> gameIdList = new List<int>();
        foreach (GameSetting gs in list)
        {
            gameIdList.Add(gs.id);
        }
        var wwwForm = new WWWForm();
        wwwForm.AddField("machineId", deviceId);
        wwwForm.AddField("gameIdList", string.Join(",", gameIdList));

        var request = UnityWebRequest.Post(URL_BASE + METHOD_POST_GAME_LIST, wwwForm);
        Log.Instance.Info(string.Format("上传游戏列表:{0}个", gameIdList.Count));
        yield return request.SendWebRequest();

        if (string.IsNullOrEmpty(request.error))
        {
            string contentText = request.downloadHandler.text;
            Log.Instance.Info("PostGameList Respond:" + contentText);
            BaseRespondData serverData = null;
            try
            {
                serverData = JsonConvert.DeserializeObject<BaseRespondData>(contentText);
            }
            catch(Exception ex)
            {
                Debug.Log(ex.Message);
            }
            if (serverData != null && serverData.status == 200)
            {
                PlayerRefUtils.GameListDirty = false;
            }
        }
        else
        {
            Log.Instance.Info("PostGameList Error:" + request.error);
        }
    }
}
