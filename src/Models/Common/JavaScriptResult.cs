using Microsoft.AspNetCore.Mvc;
using System.Text;
using System.Text.Encodings.Web;

namespace Backend.Models.Common;

public class JavaScriptResult : ContentResult
{
    public JavaScriptResult(string projectName, string type, string runMode, string email, string password, string id, string testCase, string testType, string env, string buildNo)
    {
        StringBuilder sb = new StringBuilder();

        // Only these two type values produce markup; any other type leaves Content as an empty
        // string.
        if (type == "restBuilder" || type == "messageReplay")
        {
            sb.Append("<!doctype html>\r\n");
            sb.Append("<html lang=\"en\">\r\n");
            sb.Append(" <head>\r\n");
            sb.Append("   <script src=\"/res/vender/jquery/jquery-3.5.1.min.js\"></script>\r\n");
            sb.Append("   <script type=\"text/javascript\">\r\n");
            sb.Append("     $(document).ready(function() {\r\n");
            sb.Append("       RunRestBuilder();\r\n");
            sb.Append("     });\r\n");
            sb.Append("   </script>\r\n");
            sb.Append("     <script language=\"JavaScript\" type=\"text/javascript\">\r\n");
            sb.Append("         function RunRestBuilder()\r\n");
            sb.Append("         {\r\n");
            // The values are JavaScript-escaped, so quotes or backslashes in them cannot end the
            // literal early; a null value becomes empty.
            sb.Append(string.Format("               location.href=\"TestManager://runmode:{0};username:{1};password:{2};project:{3};id:{4};testcase:{5};testtype:{6};env:{7};buildno:{8};\";\r\n", JsString(runMode), JsString(email), JsString(password), JsString(projectName), JsString(id), JsString(testCase), JsString(testType), JsString(env), JsString(buildNo)));
            sb.Append("         }\r\n");
            sb.Append("    </script>\r\n");
            sb.Append(" </head>\r\n");
            sb.Append(" <body>\r\n");
            // The link runs the same navigation again when the user clicks it.
            sb.Append("   <a href=\"#\"onclick=\"RunRestBuilder();\">테스트</a>\r\n");
            sb.Append(" </body>\r\n");
            sb.Append("</html>\r\n");
        }

        this.Content = sb.ToString();
        this.ContentType = "text/plain;charset=utf-8";
    }

    private static string JsString(string value)
    {
        return JavaScriptEncoder.Default.Encode(value ?? string.Empty);
    }
}
