// Shared script of the views. A page calls C# by setting document.title to
// {"id": <buffer div id>, "name": <MainForm method>, "arguments": [...]}; C# answers with
// {"response": [...], "success": true} in that div's value attribute. C# calls a page function by
// writing {"functionName", "arguments"} into the div cs-js-buffer and calling JS_CALL_HANDLER().
var callCount = 0;

function callCS(name, args, onResponse) {
    callCount++;
    var id = 'cs-response-' + callCount;
    var buffer = document.createElement('div');
    buffer.id = id;
    buffer.style.display = 'none';
    document.body.appendChild(buffer);
    document.title = JSON.stringify({ id: id, name: name, arguments: args || [] });
    var tries = 0;
    (function waitForResponse() {
        var value = buffer.getAttribute('value');
        if (value) {
            buffer.parentNode.removeChild(buffer);
            if (onResponse) {
                onResponse(JSON.parse(value).response);
            }
        } else if (++tries < 50) {
            setTimeout(waitForResponse, 20);
        } else {
            buffer.parentNode.removeChild(buffer);
        }
    })();
}

function JS_CALL_HANDLER() {
    var call = JSON.parse(document.getElementById('cs-js-buffer').getAttribute('value'));
    return window[call.functionName].apply(window, call.arguments);
}

function el(id) {
    return document.getElementById(id);
}

function fill(id, html) {
    if (el(id)) {
        el(id).innerHTML = html;
    }
}

function show(id, visible) {
    if (el(id)) {
        el(id).style.display = visible ? 'block' : 'none';
    }
}

// The menu (but on Welcome), the message box, progress popup and embedded viewer: the same on
// every page.
function writeCommonParts() {
    if (document.body.getAttribute('data-view') !== 'welcome') {
        el('header').innerHTML += " <a href='MainMenu.htm'>Menu</a><a href='Plates.htm'>Plates</a><a href='Airports.htm'>Airport info</a>" +
            "<a href='Navaids.htm'>Navaid info</a><a href='Update.htm'>Updates</a><a href='About.htm'>About</a><a href='MainMenu.htm?ACTION=MENUEXIT'>Exit</a>";
    }
    var parts = document.createElement('div');
    parts.innerHTML =
        "<div id='popup'><h3 id='popupTitle'></h3><div id='popupMessage'></div>" +
        "<div id='popupProgress'><div id='progressOuter'><div id='progressBar'></div></div><button onclick='onCancelClick();'>Cancel</button></div>" +
        "<div id='popupOk'><button onclick='disablePopup();'>OK</button></div>" +
        "<div id='popupYesNo'><button onclick='onPopupYes();'>Yes</button><button onclick='onPopupNo();'>No</button></div></div>" +
        "<div id='viewer'><button onclick='closeEmbeddedViewer();'>Close</button><div id='viewerContent'></div></div>" +
        "<div id='activity'>Working...</div>";
    document.body.appendChild(parts);
}

// ---- popup: message box and progress ----
var popupYes = null;

function showMessageBox(title, message, isOkOrYesNo, yesClickMethod) {
    fill('popupTitle', title);
    fill('popupMessage', message);
    popupYes = yesClickMethod || null;
    var isOk = isOkOrYesNo === true || isOkOrYesNo === 'true';
    show('popupOk', isOk);
    show('popupYesNo', !isOk);
    show('popupProgress', false);
    show('popup', true);
}

// "Yes" runs the box's yes-method; a yes/no box without one is the exit confirmation.
function onPopupYes() {
    show('popup', false);
    if (popupYes) {
        eval(popupYes);
    } else {
        window.location.href = 'MainMenu.htm?ACTION=MENUEXIT';
    }
}

function onPopupNo() {
    show('popup', false);
    if (!popupYes) {
        callCS('OnExitCancel');
    }
}

function disablePopup() {
    show('popup', false);
}

function updateProgressBar(description, status) {
    fill('popupTitle', description);
    fill('popupMessage', status);
    show('popupOk', false);
    show('popupYesNo', false);
    show('popupProgress', true);
    show('popup', true);
}

function refreshProgressBar(percent) {
    if (el('progressBar')) {
        el('progressBar').style.width = percent + '%';
    }
}

function showActivityIndicator() {
    show('activity', true);
}

function disableActivityIndicator() {
    show('activity', false);
}

function onCancelClick() {
    show('popup', false);
    callCS('OnCancelClick');
}

// ---- embedded viewer ----
function showEmbeddedViewer(html) {
    fill('viewerContent', html);
    show('viewer', true);
}

function closeEmbeddedViewer() {
    show('viewer', false);
    fill('viewerContent', '');
    callCS('CloseEmbeddedViewer');
}

// ---- app and registration info ----
function refreshAppInfo() {
    callCS('GetAppInfo', [], function (r) { fill('appInfo', r[0]); });
}

function loadRegisteredInfo() {
    callCS('GetRegisteredInfo', [], function (r) { fill('registeredInfo', r[0]); });
}

function openUrlInSystemBrowser(url) {
    callCS('OpenUrlInSystemBrowser', [url]);
}

function showUserInfoBox() {
    callCS('ShowUserInfoBox');
}

// ---- country lists, airports, navaids and plates ----
// The plate-type filter: bit n is type n of Plate.GetFlagName (0..21), bit 22 newest plates only.
function filterFlags() {
    var boxes = document.querySelectorAll('#filter input[data-bit]');
    if (boxes.length === 0) {
        return 0x3FFFFF;
    }
    var mask = 0;
    for (var i = 0; i < boxes.length; i++) {
        if (boxes[i].checked) {
            mask += Math.pow(2, parseInt(boxes[i].getAttribute('data-bit'), 10));
        }
    }
    return mask;
}

// A list with its breadcrumb: [list html, crumb html].
function showList(r) {
    fill('list', r[0]);
    fill('crumb', r.length > 1 ? r[1] : '');
}

// A country list: [list html, view name].
function showCountries(r) {
    fill('list', r[0]);
    fill('crumb', '');
}

function loadRecentCountries() {
    callCS('GetRecentCountries', [], showCountries);
}

function OnFlagClick(element, id) {
    loadRecentCountries();
}

function updateByFirstLetter(letter) {
    callCS('GetCountriesByAlphabet', [letter], showCountries);
}

function loadStates() {
    callCS('GetStates', [10199], showList);
}

function onFlagClick(element, id) {
    callCS('OnCountryClick', [id, filterFlags()], showList);
}

function onSearchClick() {
    callCS('OnSearchClick', [el('searchText').value], showList);
}

function onTableAirportRowClick(element, id) {
    callCS('OnAirportClick', [id, filterFlags()], function (r) {
        if (document.body.getAttribute('data-view') === 'plates') {
            showList(r);
        }
    });
}

function onNavaidClick(element, id) {
    callCS('OnNavaidClick', [id]);
}

function onPlateClick(id) {
    callCS('OnPlateClick', [id]);
}

function onPlatesClick(airportId) {
    callCS('GetPlatesByAirportId', [airportId]);
}

function refreshPlates(html) {
    fill('list', html);
}

function writeLetters() {
    var html = '';
    for (var c = 65; c <= 90; c++) {
        var letter = String.fromCharCode(c);
        html += "<span class='letter' onclick=\"updateByFirstLetter('" + letter + "');\">" + letter + '</span> ';
    }
    fill('letters', html);
}

// ---- options and updates ----
function onUpdateClick() {
    callCS('OnUpdateClick');
}

function DeleteAllPlates() {
    callCS('DeleteAllPlates');
}

function setCheck(id, state) {
    el(id).className = state;
}

function toggleCheck(id, method) {
    var checked = el(id).className !== 'chkmark-check';
    setCheck(id, checked ? 'chkmark-check' : 'chkmark-uncheck');
    callCS(method, [checked ? 'true' : 'false']);
}

// ---- registration (Welcome) ----
function showUnlockForm() {
    el('unlockText').value = '';
    show('unlockForm', true);
}

function closeUnlockForm() {
    show('unlockForm', false);
}

// The pasted code goes to C# as the document of the focused frame, after the marker CONFETTI:.
// An empty paste writes no marker, so it holds no code.
function submitUnlockCode() {
    var text = el('unlockText').value.replace(/^\s+|\s+$/g, '');
    var frame = el('unlockFrame');
    var doc = frame.contentWindow.document;
    doc.open();
    doc.write(text ? '<pre>CONFETTI: ' + text.replace(/&/g, '&amp;').replace(/</g, '&lt;') + '</pre>' : '<pre></pre>');
    doc.close();
    frame.contentWindow.focus();
    callCS('OnUnlockCodeSubmit');
}
