<%@ WebService Language="C#" Class="SendMessage" %>
// Stand-in for the intercom server's SendMessage web service, which can't be had here. It
// delivers a message by appending the room and the message to sendmessage.log beside it.
using System;
using System.IO;
using System.Web.Services;

[WebService(Namespace = "http://tempuri.org/")]
public class SendMessage : WebService
{
    [WebMethod]
    public Result Send(int BuildingNumber, int Unit, int Layer, int Room, string Message)
    {
        string room = BuildingNumber + "-" + Unit + "-" + Layer + "-" + Room;
        lock (typeof(SendMessage))
        {
            File.AppendAllText(Server.MapPath("~/sendmessage.log"), room + "\t" + Message + Environment.NewLine);
        }
        Result result = new Result();
        result.ResultVal = true;
        result.ResultDesc = "Message sent to room " + room;
        return result;
    }
}

public class Result
{
    public bool ResultVal;
    public string ResultDesc;
}
