<%@ Application Codebehind="Global.asax.cs" Inherits="POS.MvcApplication" Language="C#" %>
