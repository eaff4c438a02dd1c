<%@ Page Language="C#" Inherits="FENVAVEL.ShowFileForm" %>
