<%@ WebService Language="C#" Class="GeneralDataService.DataService" %>
