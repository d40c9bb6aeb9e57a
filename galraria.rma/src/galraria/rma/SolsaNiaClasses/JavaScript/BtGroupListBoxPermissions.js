<script type="text/javascript">
// Client script of BtListBoxPermissions: the two grouped lists (allowed above, denied below) and
// the allow all, deny all, promote and demote buttons all call aclControl() when used.

// Moves option into the group of the same label in list, making the group when list lacks it.
function aclMoveOption(option, list)
{
	var parent = option.parentNode;
	if (parent.tagName.toUpperCase() == 'OPTGROUP')
	{
		var group = null;
		for (var i = 0; i < list.childNodes.length && group == null; i++)
		{
			var child = list.childNodes[i];
			if (child.tagName && child.tagName.toUpperCase() == 'OPTGROUP' && child.label == parent.label)
				group = child;
		}
		if (group == null)
		{
			group = document.createElement('optgroup');
			group.label = parent.label;
			list.appendChild(group);
		}
		group.appendChild(option);
		if (parent.getElementsByTagName('option').length == 0)
			parent.parentNode.removeChild(parent);
	}
	else
	{
		list.appendChild(option);
	}
	option.selected = false;
}

// Moves the options of from to list to, all of them or only the selected ones.
function aclMoveOptions(from, to, all)
{
	var options = [];
	for (var i = 0; i < from.options.length; i++)
	{
		if (all || from.options[i].selected)
			options.push(from.options[i]);
	}
	for (var j = 0; j < options.length; j++)
		aclMoveOption(options[j], to);
}

// Acts for the list or button that raised the current event, then enables promote and demote
// only while the list they move from has a selection.
function aclControl()
{
	if (READONLY)
		return;
	var allowed  = document.getElementsByName('ALLOWED_ID')[0];
	var denied   = document.getElementsByName('DENIED_ID')[0];
	var promote  = document.getElementById('PROMOTE_ID');
	var demote   = document.getElementById('DEMOTE_ID');
	var e = window.event;
	var source = e ? (e.srcElement || e.target) : null;
	var id = source ? source.id : '';

	if (id == 'ALLOWALL_ID')
		aclMoveOptions(denied, allowed, true);
	else if (id == 'DENYALL_ID')
		aclMoveOptions(allowed, denied, true);
	else if (id == 'PROMOTE_ID')
		aclMoveOptions(denied, allowed, false);
	else if (id == 'DEMOTE_ID')
		aclMoveOptions(allowed, denied, false);

	if (promote)
		promote.disabled = (denied.selectedIndex < 0);
	if (demote)
		demote.disabled = (allowed.selectedIndex < 0);
}

// The server reads the allowed values from the posted list, so every option in it is selected
// just before the form is posted.
(function()
{
	var form = document.forms[0];
	var previous = form.onsubmit;
	form.onsubmit = function()
	{
		var allowed = document.getElementsByName('ALLOWED_ID')[0];
		if (allowed && !allowed.disabled)
		{
			for (var i = 0; i < allowed.options.length; i++)
				allowed.options[i].selected = true;
		}
		return previous ? previous.apply(this, arguments) : true;
	};
})();
</script>
