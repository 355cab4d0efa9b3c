<%@ WebService Language="C#" CodeBehind="VendorSystem.cs" Class="VendorSystemService.VendorSystem" %>
