<%@ WebService Language="C#" CodeBehind="ws_wydawka.asmx.cs" Class="briralor.ws_wydawka" %>
