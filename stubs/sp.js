// Stand-in for SharePoint's client script (what its master page loads: the script on demand loader,
// the dialog framework, NewItem, the client object model and reputation.js): not SharePoint, only what
// the web part's HTML and AELikes.js call.
var SP = SP || {};

SP.SOD = {
    sods: {},
    // a script registered for loading on demand; this stand-in has all it offers already loaded
    registerSod: function (key, url) { SP.SOD.sods[key] = url; },
    executeFunc: function (key, functionName, fn) { if (fn) fn(); }
};

SP.UI = {
    ModalDialog: {
        // shows the page at options.url in a dialog over the page; a click outside it closes it
        showModalDialog: function (options) {
            var overlay = document.createElement('div');
            overlay.className = 'ms-dlgOverlay';
            overlay.style.cssText = 'position:fixed;top:0;left:0;right:0;bottom:0;background:rgba(0,0,0,.4);z-index:1000';
            var width = options.width ? parseInt(options.width, 10) + 'px' : '70%';
            overlay.innerHTML = '<div class="ms-dlgContent" style="background:#fff;margin:5% auto;width:' + width + ';height:80%;display:flex;flex-direction:column">'
                + '<div class="ms-dlgTitle" style="padding:8px;font-size:14pt"></div>'
                + '<iframe class="ms-dlgFrame" style="flex:1;border:0"></iframe></div>';
            overlay.querySelector('.ms-dlgTitle').textContent = options.title || '';
            overlay.querySelector('iframe').src = options.url;
            overlay.onclick = function (e) {
                if (e.target != overlay) return;
                document.body.removeChild(overlay);
                if (options.dialogReturnValueCallback) options.dialogReturnValueCallback(0);
            };
            document.body.appendChild(overlay);
        },
        RefreshPage: function (dialogResult) { if (dialogResult == 1) location.reload(); }
    }
};

function NewItem(url) { location.href = url; }

// the client object model: a context queues its requests until executeQueryAsync sends them; this
// stand-in has no server, and every request succeeds
SP.ClientContext = function (url) { this.url = url; this.requests = []; };
SP.ClientContext.prototype.executeQueryAsync = function (succeeded, failed) {
    this.requests = [];
    setTimeout(succeeded, 0);
};

var Microsoft = Microsoft || {};
Microsoft.Office = { Server: { ReputationModel: { Reputation: {
    setLike: function (context, listId, itemId, like) { context.requests.push({ listId: listId, itemId: itemId, like: like }); }
} } } };
