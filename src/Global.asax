<%@ Application Inherits="Mvc_HowTo.MvcApplication" Language="C#" %>
