<%@ Application Codebehind="Global.asax.cs" Inherits="ObsaRen.Global" Language="C#" %>
