<%@ Page Language="C#" Inherits="MagicControls.Xml" %>
