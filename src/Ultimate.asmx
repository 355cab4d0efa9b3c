<%@ WebService Language="C#" CodeBehind="Ultimate.asmx.cs" Class="VendorSystemService.Ultimate" %>
