<%@ WebService Language="C#" Class="velrilio.Service" %>
