<%@ Page Language="C#" %>
<%@ Register Assembly="AENewsCarouselWebpart" Namespace="AENewsCarouselWebpart" TagPrefix="ae" %>
<%@ Register Assembly="AENewsCarouselWebpart" Namespace="System.Web.UI.WebControls.WebParts" TagPrefix="wp" %>
<%@ Register Assembly="Microsoft.SharePoint" Namespace="Microsoft.SharePoint.WebPartPages" TagPrefix="sp" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>News</title>
    <script type="text/javascript" src="/_layouts/15/sp.js"></script>
    <style>body { font-family: "Segoe UI", sans-serif; font-size: 10pt; margin: 20px; max-width: 1000px }</style>
</head>
<body>
    <form runat="server">
        <wp:WebPartManager runat="server" ID="WebPartManager" />
        <wp:WebPartZone runat="server" ID="Main">
            <ZoneTemplate>
                <sp:QueryStringFilterWebPart runat="server" ID="AudienceFilter" QueryStringParameterName="Audience" />
                <ae:AENewsCarousel runat="server" ID="News" Title="News" ListName="News" TitleField="Title"
                    TooltipField="Body" PictureField="Picture" URLField="Link" More="20" NbrColumns="3"
                    ShowDate="true" ShowLikes="true" AddNewItem="true" ItemHeight="330" />
            </ZoneTemplate>
        </wp:WebPartZone>
    </form>
</body>
</html>
