<%@ Page Language="C#" %>
<html><body>Sample web application</body></html>
