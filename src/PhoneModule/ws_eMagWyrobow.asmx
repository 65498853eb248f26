<%@ WebService Language="C#" CodeBehind="ws_eMagWyrobow.asmx.cs" Class="briralor.ws_emagwyrobow" %>
