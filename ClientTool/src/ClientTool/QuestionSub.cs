/*
 * Posts a repair result to the server as JSON through one shared instance, choosing the test
 * endpoint when CommonData.testModel is set.
 */
using ClientTool.Helper;
using Newtonsoft.Json;

namespace ClientTool
{
    /// <summary>
    /// 向服务端提交修复结果
    /// </summary>
    internal class QuestionSub
    {
        private static readonly QuestionSub instance = new QuestionSub();

        private QuestionSub() { }

        public static QuestionSub GetInstance()
        {
            return instance;
        }

        public bool UpdateFixState(bool fixedOk, string reason, string project, string submitter)
        {
            string url = "http://unify.example:10070/UnifyOnline/business/cs/fixState?";
            if (CommonData.testModel)
            {
                url = "http://203.0.113.10:8090/UnifyOnline/business/cs/fixState?";
            }
            // The anonymous object gives the keys fixState, reason, project and submitter in that
            // order, so false, "x", "P", "S" serialize to
            // {"fixState":false,"reason":"x","project":"P","submitter":"S"}.
            string postData = JsonConvert.SerializeObject(new { fixState = fixedOk, reason, project, submitter });
            string htmlRet = HttpHelper.PostDataGetHtml(url, postData, true);
            // The call counts as failed only when the reply contains Network error; any other
            // reply is logged and returns true.
            if (htmlRet.Contains("Network error"))
            {
                LogHelper.WriteErrorLog("提交修复结果失败:" + htmlRet);
                return false;
            }
            LogHelper.WriteLog("提交修复结果:" + postData + " 返回:" + htmlRet);
            return true;
        }
    }
}
