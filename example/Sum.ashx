<%@ WebHandler Language="C#" Class="SumService" %>
