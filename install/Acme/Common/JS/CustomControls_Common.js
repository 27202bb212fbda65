// Client script of the ListControl: paging and sorting postbacks, row selection kept in
// Hidden_<list>_SelRecIDs, the action-bar buttons, popups and field validation.

function List_GetSelectedIDs(listId) {
    var hidden = document.getElementById('Hidden_' + listId + '_SelRecIDs');
    return hidden ? hidden.value : '';
}

function List_SetSelectedIDs(listId, ids) {
    var hidden = document.getElementById('Hidden_' + listId + '_SelRecIDs');
    if (hidden) hidden.value = ids.join(',');
    var count = document.getElementById('Hidden_' + listId + '_SelRowCount');
    if (count) count.value = ids.length;
    var span = document.getElementById('Div_SelectedRowCountAcrossPage_' + listId);
    if (span) span.innerHTML = ids.length;
}

function List_CheckedValues(prefix) {
    var boxes = document.getElementsByName(prefix), ids = [];
    for (var i = 0; i < boxes.length; i++) if (boxes[i].checked) ids.push(boxes[i].value);
    return ids;
}

// Posts back a pager or sort link with the selected row IDs: "<flag>$AL$<ids>".
function ListIteratorPostBack(target, flag, prefix, listId) {
    var ids = document.getElementById('Hidden_' + listId + '_SelRecIDs') ? List_GetSelectedIDs(listId) : List_CheckedValues(prefix).join(',');
    __doPostBack(target, flag + '$AL$' + ids);
}

// Adds or removes the row of a selection box in the selected IDs.
function UpdateSelectedRows(box, listId) {
    var value = List_GetSelectedIDs(listId), ids = value ? value.split(',') : [], at = -1;
    for (var i = 0; i < ids.length; i++) if (ids[i] == box.value) at = i;
    if (box.checked && at < 0) ids.push(box.value);
    if (!box.checked && at >= 0) ids.splice(at, 1);
    List_SetSelectedIDs(listId, ids);
}

function ListSelectAll(all, prefix, listId) {
    var boxes = document.getElementsByName(prefix);
    for (var i = 0; i < boxes.length; i++) {
        if (boxes[i].disabled || boxes[i].checked == all.checked) continue;
        boxes[i].checked = all.checked;
        UpdateSelectedRows(boxes[i], listId);
    }
}

// Action-bar buttons that need a selection (delete, copy) or allow none (export, download).
function HandleCompulsarySelectionButton(acrossPage, controlId, prefix, listId, confirmMsg) {
    var ids = acrossPage ? List_GetSelectedIDs(listId) : List_CheckedValues(prefix).join(',');
    if (!ids) { alert('Select at least one row.'); return; }
    if (confirmMsg && !confirm(confirmMsg)) return;
    __doPostBack(controlId, ids);
}

function HandleAllowNoSelectionButton(acrossPage, controlId, prefix, listId, confirmMsg) {
    var ids = acrossPage ? List_GetSelectedIDs(listId) : List_CheckedValues(prefix).join(',');
    if (!ids && confirmMsg && !confirm(confirmMsg)) return;
    __doPostBack(controlId, ids);
}

// Opens the in-built add popup for the number of rows chosen in the action bar.
function HandleInBuiltAddClick(listId, actionBarId, rowsCtrlOrder) {
    var url = document.getElementById(listId + '_InBuiltAddUrl');
    var rows = document.getElementById(actionBarId + '_NumberOfSeriesRows');
    if (url) eval(url.value.replace('$ALNOOFROWS$', rows ? rows.value : '1'));
}

function HandleInBuiltDelete(mode, target, recNumber, arg) {
    __doPostBack(target, recNumber);
}

function HideInBuiltActionDiv() {
}

// Popup windows (ALPopupControl).
function ALPopup_Show(id, url, width, height, dimmer) {
    var div = document.getElementById(id);
    if (!div) return;
    div.style.width = width + 'px';
    div.style.height = height + 'px';
    div.style.left = '50px';
    div.style.top = '50px';
    div.style.display = 'block';
    var frame = document.getElementById(id + '_Frame');
    if (frame && url) frame.src = url;
}

function ALPopup_Close(id) {
    var div = document.getElementById(id);
    if (div) div.style.display = 'none';
}

// Date fields (JCalendar): keeps the hidden "day month year" value in step with the text.
function JCalendar_Change(text, hiddenId) {
    var months = ['January', 'February', 'March', 'April', 'May', 'June', 'July', 'August', 'September', 'October', 'November', 'December'];
    var date = new Date(text.value), hidden = document.getElementById(hiddenId);
    if (!hidden) return;
    hidden.value = isNaN(date.getTime()) ? '' : date.getDate() + ' ' + months[date.getMonth()] + ' ' + date.getFullYear();
}

function HidePreview(listId) {
}

function List_LoadDigitalAsset(listId) {
}

// Field validation. Each List_Validate_* takes the field first and returns false when the value
// is refused; the field is then marked and its message shown.
function List_Fail(field, msg) {
    field.className = (field.className || '').replace(/ ListInvalidField/g, '') + ' ListInvalidField';
    field.title = msg;
    alert(msg);
    return false;
}

function List_Pass(field) {
    field.className = (field.className || '').replace(/ ListInvalidField/g, '');
    return true;
}

function List_Validate_Mandatory(field, msg, type, notRequiredValue) {
    var value = (field.value || '').replace(/^\s+|\s+$/g, '');
    if (value == '' || (notRequiredValue && value == notRequiredValue)) return List_Fail(field, msg || 'A value is required.');
    return List_Pass(field);
}

function List_Validate_Numeric(field, msg, unused) {
    var value = (field.value || '').replace(/^\s+|\s+$/g, '');
    if (value != '' && !/^-?\d+$/.test(value)) return List_Fail(field, msg || 'Enter a whole number.');
    return List_Pass(field);
}

function List_Number(value, decimalSep, groupSep) {
    if (groupSep) value = value.split(groupSep).join('');
    if (decimalSep && decimalSep != '.') value = value.split(decimalSep).join('.');
    return value;
}

function List_Validate_Float(field, msg, decimalSep, groupSep, digits, allowNegative) {
    var value = List_Number((field.value || '').replace(/^\s+|\s+$/g, ''), decimalSep, groupSep);
    if (value == '') return List_Pass(field);
    if (isNaN(Number(value)) || (!allowNegative && Number(value) < 0)) return List_Fail(field, msg || 'Enter a number.');
    return List_Pass(field);
}

function List_Validate_Currency(field, msg, decimalSep, groupSep, digits) {
    return List_Validate_Float(field, msg || 'Enter an amount.', decimalSep, groupSep, digits, true);
}

function List_Validate_Length(field, msg, maxLength) {
    if ((field.value || '').length > maxLength) return List_Fail(field, msg || 'Enter at most ' + maxLength + ' characters.');
    return List_Pass(field);
}

function List_Validate_Range(field, msg, unused, minValue, maxValue) {
    var value = (field.value || '').replace(/^\s+|\s+$/g, '');
    if (value == '') return List_Pass(field);
    var number = Number(value);
    if (isNaN(number) || number < minValue || number > maxValue) return List_Fail(field, msg || 'Enter a value from ' + minValue + ' to ' + maxValue + '.');
    return List_Pass(field);
}

// Runs the checks given as script texts on a field; false when one refuses the value.
function List_RunChecks(field, checks) {
    for (var i = 0; i < checks.length; i++) {
        if (checks[i] && new Function('return ' + checks[i].replace(/;\s*$/, '')).call(field) === false) return false;
    }
    return true;
}

function List_EventHandler(field, checks, unused, evt) {
    return List_RunChecks(field, checks);
}

// Validates every field of the list before a submit (ListControl.ValidationJavaScriptFunction).
// columns[i] = [id suffix with $ROWID$, flags: mandatory / has checks / has mandatory check].
function ValidateListFields(prefix, columns, mandatoryChecks, checks) {
    for (var row = 1; row < 10000; row++) {
        var found = false;
        for (var i = 0; i < columns.length; i++) {
            var field = document.getElementById(prefix + columns[i][0].replace('$ROWID$', row));
            if (!field) continue;
            found = true;
            var flags = columns[i][1];
            if (flags.charAt(2) == '1' && !List_RunChecks(field, [mandatoryChecks[i]])) return false;
            if (flags.charAt(1) == '1' && checks[i] && !List_RunChecks(field, eval(checks[i]))) return false;
        }
        if (!found) break;
    }
    return true;
}
