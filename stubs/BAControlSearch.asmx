<%@ WebService Language="C#" Class="BAControlSearch" %>
// Stand-in for the BA system's BAControlSearch web service, which can't be had here. It answers
// from BAControlData.txt beside it: one record a line, "controller<TAB>port#description#type#status#time".
using System.Collections.Generic;
using System.IO;
using System.Web.Services;

[WebService(Namespace = "http://tempuri.org/")]
public class BAControlSearch : WebService
{
    // The controller's records whose time lies between StartTime and EndTime; an empty bound is open.
    [WebMethod]
    public string[] GetBADataByControl(string controller, string StartTime, string EndTime)
    {
        List<string> records = new List<string>();
        foreach (string line in File.ReadAllLines(Server.MapPath("~/BAControlData.txt")))
        {
            string[] parts = line.Split('\t');
            if (parts.Length != 2 || parts[0] != controller) continue;
            string time = parts[1].Split('#')[4];
            if ((string.IsNullOrEmpty(StartTime) || string.CompareOrdinal(time, StartTime) >= 0)
                && (string.IsNullOrEmpty(EndTime) || string.CompareOrdinal(time, EndTime) <= 0))
            {
                records.Add(parts[1]);
            }
        }
        return records.ToArray();
    }
}
