<%@ Page Language="C#" Inherits="FENVAVEL.HistoryForm" %>
