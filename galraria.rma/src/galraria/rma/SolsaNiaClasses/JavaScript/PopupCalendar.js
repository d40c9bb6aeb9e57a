<script type="text/javascript">
// Client script of one DateControl: its calendar button calls Calendar.show with the id of the
// control's span, and the picked date is handed to the span's ONSELECTED handler below.

// Copies the date the calendar put on the span into the year, month and day drop-downs.
function populateCalendar_NAME()
{
	var lD=null;
	var uD=null;
	var picked = document.getElementById('NAME').selectedDate;
	if (picked == null)
		return;
	if ((lD != null && picked < lD) || (uD != null && picked > uD))
	{
		alert('The date is out of the allowed range');
		return;
	}
	calendarSelectValue(document.getElementById('YEAR_DROP_DOWN_ID'), picked.getFullYear());
	calendarSelectValue(document.getElementsByName('MONTH_DROP_DOWN_ID')[0], picked.getMonth() + 1);
	calendarSelectValue(document.getElementsByName('DAY_DROP_DOWN_ID')[0], picked.getDate());
}

// Selects the option of list whose value is value, adding it when the list lacks it.
function calendarSelectValue(list, value)
{
	for (var i = 0; i < list.options.length; i++)
	{
		if (list.options[i].value == String(value))
		{
			list.selectedIndex = i;
			return;
		}
	}
	list.options[list.options.length] = new Option(String(value), String(value));
	list.selectedIndex = list.options.length - 1;
}

// The page's calendar script may define Calendar; otherwise the date is asked for as yyyy-mm-dd.
if (typeof Calendar == 'undefined')
{
	var Calendar = {
		show: function(spanId)
		{
			var span = document.getElementById(spanId);
			var text = prompt('Date (yyyy-mm-dd)', '');
			var parts = text ? /^\s*(\d{4})-(\d{1,2})-(\d{1,2})\s*$/.exec(text) : null;
			if (parts == null)
				return false;
			span.selectedDate = new Date(parseInt(parts[1], 10), parseInt(parts[2], 10) - 1, parseInt(parts[3], 10));
			new Function(span.getAttribute('ONSELECTED'))();
			return false;
		}
	};
}
</script>
