/*
 * Handles defects: reads and attachment calls pass straight to IDefectRepository, while adding or
 * updating a defect first raises alerts and notifications. AddAsync and UpdateAsync load the
 * notification settings from ISystemService, pick an e-mail recipient from Tuner and Responsible,
 * save an alert whose target depends on the status, and send e-mail, Slack and Line messages for
 * each channel whose flag is on. Only after all of that do they write the defect through the
 * repository. UpdateAsync first looks the defect up and throws NotFoundException when it is
 * absent. Mail bodies come from SendCreationEmail, which HTML-encodes each field and reads the
 * project name from the current request.
 */
using Backend.Helpers.Exceptions;
using Backend.Helpers.Filters;
using Backend.Helpers.Integration;
using static Backend.Helpers.Util;
using Backend.Models;
using Backend.Models.DefectDTO;
using Backend.Models.SystemDTO;
using Backend.Repositories;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using System.Net;
using System.Text;

namespace Backend.Services;

/// <summary>
/// AddAsync and UpdateAsync are explicit interface implementations, so they can be called only
/// through an IDefectService reference; the other members are also public on the class.
/// </summary>
public class DefectService : IDefectService
{
    /// <summary>
    /// Holds all persisted defect and attachment data; every public and interface method here ends
    /// in a call on it.
    /// </summary>
    private readonly IDefectRepository _defectRepository;
    /// <summary>
    /// Receives the HTML mail built by SendCreationEmail.
    /// </summary>
    private readonly IEmailService _emailService;
    /// <summary>
    /// Supplies the notification settings (channel flags, Slack URL and channel, Line token) and
    /// stores alerts.
    /// </summary>
    private readonly ISystemService _systemService;
    /// <summary>
    /// Read only in SendCreationEmail, to take the project name from the current request's Items.
    /// </summary>
    private readonly IHttpContextAccessor _httpContextAccessor;    

    /// <summary>
    /// The four dependencies are stored without checks, so a null one surfaces only when a member
    /// that uses it runs.
    /// </summary>
    public DefectService(           
                IDefectRepository defectRepository, 
                IEmailService emailService,
                ISystemService systemService,
                IHttpContextAccessor httpContextAccessor)
    {        
        _defectRepository = defectRepository;
        _emailService = emailService;
        _systemService = systemService;
        _httpContextAccessor = httpContextAccessor;        
    }

    /// <summary>
    /// Returns the repository insert's result. Every notification step runs before it, so an
    /// exception in the settings lookup, an alert save, flag parsing, building the mail body or the
    /// awaited Line send leaves the defect unsaved.
    /// </summary>
    async Task<int> IDefectService.AddAsync(Defect defect)
    {        
        // Stays empty when Tuner and Responsible are both set or both empty. The e-mail step still
        // runs with this empty recipient if SMTP is on.
        string mailTo = string.Empty;
        NotificationSetting notification = await _systemService.GetNotificationSettingAsync();

        // Example: Tuner "t1" with Responsible empty gives "t1"; Tuner empty with Responsible "r1"
        // gives "r1"; both filled gives an empty string.
        if (!string.IsNullOrEmpty(defect.Tuner) && string.IsNullOrEmpty(defect.Responsible))
        {
            mailTo = defect.Tuner;
        }
        else if (!string.IsNullOrEmpty(defect.Responsible) && string.IsNullOrEmpty(defect.Tuner))
        {
            mailTo = defect.Responsible;
        }
       
        // The status string is compared with enum member names, so it must equal their ToString
        // exactly. 조치자지정 (DefectStatus) or 확인완료 (TuningStatus) alerts the Responsible user, 조치완료
        // alerts the Reviewer, and any other status saves no alert.
        if (defect.Status == DefectStatus.조치자지정.ToString() || defect.Status == TuningStatus.확인완료.ToString())
        {
            await _systemService.SaveAlertAsync(defect.Responsible, AlertLevel.Warn.ToString(), defect.TestType, defect.Id, defect.Status);
        }
        else if (defect.Status == DefectStatus.조치완료.ToString())
        {
            await _systemService.SaveAlertAsync(defect.Reviewer, AlertLevel.Warn.ToString(), defect.TestType, defect.Id, defect.Status);
        }

        // Each flag string is parsed as an integer and mapped by Convert.ToBoolean: "0" is off,
        // "1" or any other non-zero integer is on. A null or non-numeric value throws before the
        // defect is saved.
        if (Convert.ToBoolean(Int32.Parse(notification.SmtpEnabled)))
        {
            SendCreationEmail(mailTo, defect);
        }        

        if (Convert.ToBoolean(Int32.Parse(notification.SlackEnabled)))
        {
            // A new SlackNotifier is created on each call from the configured SlackUrl, and the
            // text goes to the configured SlackChannel.
            SlackNotifier client = new SlackNotifier(notification.SlackUrl);
            StringBuilder sb = new StringBuilder();
            // The message has six lines: id, status, reviewer, review date, description and
            // responsible. The Line block below and UpdateAsync build the same text, so a format
            // change has to be repeated in all four places.
            sb.AppendLine("TestManager Notification(결함번호("+ defect.Id +")");
            sb.AppendLine("결함상태:"+ defect.Status);
            sb.AppendLine("등록자:" + defect.Reviewer);
            sb.AppendLine("등록일:" + defect.ReviewDate);
            sb.AppendLine("결함내용:" + defect.Description);            
            sb.AppendLine("조치자:" + defect.Responsible);
            // The returned task is not awaited, so execution moves on to the Line step and the
            // insert without waiting for the Slack post.
            client.SendMessageAsync(sb.ToString(), notification.SlackChannel);
        }

        if (Convert.ToBoolean(Int32.Parse(notification.LineEnabled)))
        {
            // The using block disposes the LineNotification only after the awaited send has
            // completed.
            using (LineNotification lineNotification = new LineNotification())
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("TestManager Notification(결함번호(" + defect.Id + ")");
                sb.AppendLine("결함상태:" + defect.Status);
                sb.AppendLine("등록자:" + defect.Reviewer);
                sb.AppendLine("등록일:" + defect.ReviewDate);
                sb.AppendLine("결함내용:" + defect.Description);
                sb.AppendLine("조치자:" + defect.Responsible);
                // Sends the text with the LineToken from the settings. Because the call is
                // awaited, an exception here propagates and the insert below never runs.
                await lineNotification.SendNotification(sb.ToString(), notification.LineToken);
            }
                
        }

        return await _defectRepository.AddAsync(defect);
    }

    /// <summary>
    /// The paging filter and search criteria go to the repository unchanged.
    /// </summary>
    public async Task<List<DefectList>> GetAllAsync(PaginationFilter filter, DefectSearchCriteria searchCriteria)
    {
        return await _defectRepository.GetAllAsync(filter, searchCriteria);
    }

    /// <summary>
    /// Runs the same notification flow as AddAsync after an existence check and returns the
    /// repository's update result. A defect that fails the check triggers neither notifications nor
    /// an update.
    /// </summary>
    async Task<bool> IDefectService.UpdateAsync(Defect defect)
    {
        // Reuses GetByIdAsync with openType "open"; the lookup is keyed by both the id and the
        // test type of the incoming defect.
        EditDefect item = await GetByIdAsync(defect.Id, defect.TestType, "open");

        // An unknown id leaves the returned item's Id at its default "0" (or empty): "not found".
        if (string.IsNullOrEmpty(item.Id) || item.Id == "0")
        {
            throw new NotFoundException("등록된 결함 정보가 없습니다.");
        }

        // Same recipient rule as AddAsync: set only when exactly one of Tuner and Responsible is
        // filled.
        string mailTo = string.Empty;

        NotificationSetting notification = await _systemService.GetNotificationSettingAsync();

        if (!string.IsNullOrEmpty(defect.Tuner) && string.IsNullOrEmpty(defect.Responsible))
        {
            mailTo = defect.Tuner;
        }
        else if (!string.IsNullOrEmpty(defect.Responsible) && string.IsNullOrEmpty(defect.Tuner))
        {
            mailTo = defect.Responsible;
        }

        // Alert targets mirror AddAsync: Responsible for 조치자지정 or 확인완료, Reviewer for 조치완료.
        if (defect.Status == DefectStatus.조치자지정.ToString() || defect.Status == TuningStatus.확인완료.ToString())
        {
            await _systemService.SaveAlertAsync(defect.Responsible, AlertLevel.Warn.ToString(), defect.TestType, defect.Id, defect.Status);
        }
        else if (defect.Status == DefectStatus.조치완료.ToString())
        {
            await _systemService.SaveAlertAsync(defect.Reviewer, AlertLevel.Warn.ToString(), defect.TestType, defect.Id, defect.Status);
        }

        // An update also sends the mail built by SendCreationEmail; the flags are parsed the same
        // way, with "0" meaning off.
        if (Convert.ToBoolean(Int32.Parse(notification.SmtpEnabled)))
        {
            SendCreationEmail(mailTo, defect);
        }

        // The Slack and Line texts are identical to those in AddAsync.
        if (Convert.ToBoolean(Int32.Parse(notification.SlackEnabled)))
        {
            SlackNotifier client = new SlackNotifier(notification.SlackUrl);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("TestManager Notification(결함번호(" + defect.Id + ")");
            sb.AppendLine("결함상태:" + defect.Status);
            sb.AppendLine("등록자:" + defect.Reviewer);
            sb.AppendLine("등록일:" + defect.ReviewDate);
            sb.AppendLine("결함내용:" + defect.Description);
            sb.AppendLine("조치자:" + defect.Responsible);
            client.SendMessageAsync(sb.ToString(), notification.SlackChannel);
        }

        if (Convert.ToBoolean(Int32.Parse(notification.LineEnabled)))
        {
            using (LineNotification lineNotification = new LineNotification())
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("TestManager Notification(결함번호(" + defect.Id + ")");
                sb.AppendLine("결함상태:" + defect.Status);
                sb.AppendLine("등록자:" + defect.Reviewer);
                sb.AppendLine("등록일:" + defect.ReviewDate);
                sb.AppendLine("결함내용:" + defect.Description);
                sb.AppendLine("조치자:" + defect.Responsible);
                await lineNotification.SendNotification(sb.ToString(), notification.LineToken);
            }

        }

        // Reached only when every step above has succeeded.
        return await _defectRepository.UpdateAsync(defect);
    }

    /// <summary>
    /// Makes any value HTML-safe for the mail body. Null becomes an empty string; anything else
    /// goes through ToString and then WebUtility.HtmlEncode, so "&lt;b&gt;&amp;" becomes
    /// "&amp;lt;b&amp;gt;&amp;amp;".
    /// </summary>
    private static string Encode(object? value)
    {
        return WebUtility.HtmlEncode(value?.ToString() ?? string.Empty);
    }

    /// <summary>
    /// Builds a self-contained HTML page with inline CSS, showing the defect's fields in a
    /// two-column table plus a button link, and hands it to the e-mail service. It needs an active
    /// HttpContext whose Items hold "projectName"; otherwise building the string throws before any
    /// mail is sent.
    /// </summary>
    private void SendCreationEmail(string eMail, Defect model)
    {
        // In this interpolated verbatim string, doubled braces in the CSS become literal braces
        // and doubled quotes become one quote. Each interpolated defect field goes through Encode,
        // so markup in user data shows as text. The button link packs the recipient, the project
        // name, the defect id and the test type into semicolon-separated key:value pairs.
        string text = $@"<!DOCTYPE html>
                                <html lang=""ko"">
                                <head>
                                    <meta charset=""UTF-8"">
                                    <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
                                    <title>결함 알림</title>
                                    <style>
                                        body {{
                                            font-family: Arial, sans-serif;
                                            background-color: #f4f4f9;
                                            margin: 0;
                                            padding: 0;
                                        }}
                                        .email-container {{
                                            width: 100%;
                                            max-width: 700px;
                                            margin: 20px auto;
                                            padding: 20px;
                                            background-color: #ffffff;
                                            border-radius: 8px;
                                            box-shadow: 0 2px 5px rgba(0, 0, 0, 0.1);
                                        }}
                                        .header {{
                                            text-align: left;
                                            padding-bottom: 20px;
                                        }}
                                        .header h1 {{
                                            color: #333;
                                        }}
                                        .content {{
                                            font-size: 16px;
                                            color: #333;
                                            line-height: 1.6;
                                            margin-bottom: 20px;
                                        }}
                                        .table-container {{
                                            width: 100%;
                                            margin-top: 20px;
                                            border-collapse: collapse;
                                        }}
                                        .table-container th, .table-container td {{
                                            padding: 12px;
                                            text-align: left;
                                            border: 1px solid #ddd;
                                        }}
                                        .table-container th {{
                                            background-color: #f2f2f2;
                                            color: #333;
                                        }}
                                        .table-container td {{
                                            background-color: #fafafa;
                                        }}
                                        .footer {{
                                            text-align: center;
                                            font-size: 14px;
                                            color: #888;
                                            margin-top: 20px;
                                        }}
                                        .footer a {{
                                            color: #007BFF;
                                            text-decoration: none;
                                        }}
                                        .btn {{
                                            display: inline-block;
                                            background-color: #007BFF;
                                            color: #fff;
                                            padding: 10px 20px;
                                            text-align: center;
                                            border-radius: 5px;
                                            text-decoration: none;
                                            margin-top: 20px;
                                        }}
                                    </style>
                                </head>
                                <body>
                                    <div class=""email-container"">
                                        <div class=""header"">
                                            <img src=""http://203.0.113.10/program/TestManager%EB%A1%9C%EA%B3%A0.png"" alt=""TestManager"">
                                            <h1>결함[{Encode(model.Id)}] 알림</h1>
                                        </div>
                                        <div class=""content"">
                                            <table class=""table-container"">
                                                <thead>
                                                    <tr>
                                                        <th>항목</th>
                                                        <th>내용</th>
                                                    </tr>
                                                </thead>
                                                <tbody>
			                                    <tr>
                                                        <td>조치상태</td>
                                                        <td>{Encode(model.Status)}</td>
                                                    </tr>	
                                                    <tr>
                                                        <td>결함유형</td>
                                                        <td>{Encode(model.DefectType)}</td>
                                                    </tr>
                                                    <tr>
                                                        <td>우선순위</td>
                                                        <td>{Encode(model.Severity)}</td>
                                                    </tr>
                                                    <tr>
                                                        <td>연계번호</td>
                                                        <td>{Encode(model.JiraKey)}</td>
                                                    </tr>
                                                    <tr>
                                                        <td>등록자</td>
                                                        <td>{Encode(model.Reviewer)}</td>
                                                    </tr>
                                                    <tr>
                                                        <td>등록일</td>
                                                        <td>{Encode(model.ReviewDate)}</td>
                                                    </tr>
                                                    <tr>
                                                        <td>결함내용</td>
                                                        <td>{Encode(model.Description)}</td>
                                                    </tr>	
                                                    <tr>
                                                        <td>튜너</td>
                                                        <td>{Encode(model.Tuner)}</td>
                                                    </tr>	
			                                    <tr>
                                                        <td>가이드여부</td>
                                                        <td>{Encode(model.SubmitType)}</td>
                                                    </tr>			
			                                    <tr>
                                                        <td>가이드일</td>
                                                        <td>{Encode(model.SubmitDate)}</td>
                                                    </tr>	
                                                    <tr>	
                                                        <td>조치자</td>
                                                        <td>{Encode(model.Responsible)}</td>
                                                    </tr>	
			                                    <tr>
                                                        <td>조치여부</td>
                                                        <td>{Encode(model.UpdateType)}</td>
                                                    </tr>
			                                    <tr>
                                                        <td>조치완료일</td>
                                                        <td>{Encode(model.UpdateDate)}</td>
                                                    </tr>	
			                                    <tr>
                                                        <td>조치내용</td>
                                                        <td>{Encode(model.Comment)}</td>
                                                    </tr>			
			                                    <tr>
                                                        <td>확인완료여부</td>
                                                        <td>{Encode(model.CloseType)}</td>
                                                    </tr>											
			                                    <tr>
                                                        <td>조건부완료유형</td>
                                                        <td>{Encode(model.DetailType)}</td>
                                                    </tr>
			                                    <tr>
                                                        <td>확인완료일</td>
                                                        <td>{Encode(model.CloseDate)}</td>
                                                    </tr>	
                                                </tbody>
                                            </table>

			                                <p>더 자세한 내용은 아래 링크에서 확인할 수 있습니다:</p>
                                            <a href=""TestManager://runmode:openTuning;username:{Encode(eMail)};password:1234;project:{Encode(_httpContextAccessor.HttpContext.Items["projectName"].ToString())};id:{Encode(model.Id)};testCase:;testtype:{Encode(model.TestType)};env:;buildno:;favoriteId:;"" class=""btn"">자세히 보기</a>
                                        </div>
                                        <div class=""footer"">
                                            <p>이 메일은 자동으로 발송된 메일입니다.</p>
                                        </div>
                                    </div>
                                </body>
                                </html>
                                ";

        // The h4 heading, with the description HTML-encoded, comes before the page text. The task
        // from SendEmailAsync is not awaited, so this method returns before the mail is sent, and
        // a failure while sending does not reach AddAsync or UpdateAsync.
        _emailService.SendEmailAsync(eMail, $"결함 배정(<strong>{model.Description}</strong>))", $"<h4>결함 배정(<strong>{Encode(model.Description)}</strong>))</h4>\r\n                         {text}");
    }

    /// <summary>
    /// UpdateAsync also calls this, with openType "open", as its existence check.
    /// </summary>
    public async Task<EditDefect> GetByIdAsync(string id, string testType, string openType)
    {
        return await _defectRepository.GetByIdAsync(id, testType, openType);
    }

    /// <summary>
    /// Counts the defects matching the criteria, as computed by the repository.
    /// </summary>
    public async Task<int> GetCountAsync(DefectSearchCriteria searchCriteria)
    {
        return await _defectRepository.GetCountAsync(searchCriteria);
    }

    /// <summary>
    /// Only the defect id, creator and file name are passed on; the file content itself is not
    /// handled here.
    /// </summary>
    public async Task<bool> SaveAttachmentAsync(string id, string creator, string fileName)
    {
        return await _defectRepository.SaveAttachmentAsync(id, creator, fileName);
    }

    /// <summary>
    /// Lists one page of attachments for a defect id.
    /// </summary>
    public async Task<List<Attachment>> GetAttachmentListAsync(PaginationFilter filter, string id)
    {
        return await _defectRepository.GetAttachmentListAsync(filter, id);
    }

    /// <summary>
    /// Returns the repository's success flag for the deletion.
    /// </summary>
    public async Task<bool> DeleteAttachmentAsync(string attachmentId)
    {
        return await _defectRepository.DeleteAttachmentAsync(attachmentId);
    }

    /// <summary>
    /// Returns the string the repository produces for the attachment id, unchanged.
    /// </summary>
    public async Task<string> GetBinaryFileAsync(string attachmentId)
    {
        return await _defectRepository.GetBinaryFileAsync(attachmentId);
    }

    public async Task<string> GetDefectCountAsync(string id, string testType)
    {
        return await _defectRepository.GetDefectCountAsync(id, testType);
    }

    /// <summary>
    /// Returns the repository's string for the id and test type, unchanged.
    /// </summary>
    public async Task<string> GetNewDefectIdAsync(string id, string testType)
    {
        return await _defectRepository.GetNewDefectIdAsync(id, testType);
    }

    /// <summary>
    /// Takes the same id and test type arguments as GetNewDefectIdAsync and likewise returns the
    /// repository's string.
    /// </summary>
    public async Task<string> GetExistingDefectIdAsync(string id, string testType)
    {
        return await _defectRepository.GetExistingDefectIdAsync(id, testType);
    }

    /// <summary>
    /// Counts the attachments stored for a defect id.
    /// </summary>
    public async Task<int> GetAttachmentCountAsync(string id)
    {
        return await _defectRepository.GetAttachmentCountAsync(id);
    }
    /// <summary>
    /// Returns the list of test types the repository holds.
    /// </summary>
    public async Task<List<string>> GetTestTypeAsync()
    {
        return await _defectRepository.GetTestTypeAsync();
   }

    /// <summary>
    /// Takes the same filter and criteria types as GetAllAsync; the total for paging comes from
    /// GetRelatedDefectListCountAsync below.
    /// </summary>
    public async Task<List<DefectList>> GetRelatedDefectList(PaginationFilter validFilter, DefectSearchCriteria searchCriteria)
    {
        return await _defectRepository.GetRelatedDefectList(validFilter, searchCriteria);
    }

    /// <summary>
    /// Counts related defects for the same criteria as GetRelatedDefectList.
    /// </summary>
    public async Task<int> GetRelatedDefectListCountAsync(DefectSearchCriteria searchCriteria)
    {
        return await _defectRepository.GetRelatedDefectListCountAsync(searchCriteria);
    }
}
