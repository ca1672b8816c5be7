<%@ Page Language="C#" %>
<html><body>Sample web site</body></html>
