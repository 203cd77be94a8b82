<%@ Application Language="C#" CodeBehind="Global.asax.cs" Inherits="SampleWebApp.Global" %>
