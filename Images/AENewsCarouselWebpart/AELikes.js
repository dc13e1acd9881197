// Likes of the news carousel's items: the Like link under each item likes it, or unlikes it when this
// page already liked it, through SharePoint's reputation.js, and then shows the new count.
function AELikePage(likeid, webUrl, listId, itemId) {
    var button = document.getElementById('LikeButton' + likeid);
    var like = button.getAttribute('data-liked') != '1';
    SP.SOD.executeFunc('reputation.js', 'Microsoft.Office.Server.ReputationModel.Reputation', function () {
        var context = new SP.ClientContext(webUrl);
        Microsoft.Office.Server.ReputationModel.Reputation.setLike(context, listId, itemId, like);
        context.executeQueryAsync(function () {
            var count = document.getElementById('LikeCount' + likeid);
            var likes = (parseInt(count.innerHTML, 10) || 0) + (like ? 1 : -1);
            count.innerHTML = likes > 0 ? likes : '';
            button.setAttribute('data-liked', like ? '1' : '0');
            button.innerHTML = like ? 'Unlike' : 'Like';
        }, function () { });
    });
}

window.addEventListener('load', function () {
    var buttons = document.querySelectorAll('a.LikeButton');
    for (var i = 0; i < buttons.length; i++) {
        buttons[i].style.marginLeft = '4px';
        if (buttons[i].innerHTML == '') buttons[i].innerHTML = 'Like';
    }
});
