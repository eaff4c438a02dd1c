<%@ Application Inherits="FENVAVEL.Global" %>
