<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="CurrMapImg.aspx.cs" Inherits="SampleWebApp.CurrMapImg" %>
