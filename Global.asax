<%@ Application Codebehind="Global.asax.cs" Inherits="SPR.WebAPI.WebApiApplication" Language="C#" %>
