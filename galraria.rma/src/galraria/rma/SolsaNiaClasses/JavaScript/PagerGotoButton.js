<script type="text/javascript">
// Client script of the data grid pager and its go-to-page box (BtPageGotoButton, BtDataGrid).

// Returns the page number typed into box when it lies between 1 and pageCount, else "".
function validateMe(box, pageCount)
{
	var page = parseInt(box.value, 10);
	if (isNaN(page) || page < 1 || page > pageCount || String(page) != box.value.replace(/^\s+|\s+$/g, ''))
	{
		alert('Please enter a page number from 1 to ' + pageCount);
		box.focus();
		return '';
	}
	return String(page);
}

// Posts a pager link back without running the form's onsubmit checks, so paging is never
// held up by the validators of the page.
function doPostBackPager(eventTarget, eventArgument)
{
	var form = document.forms[0];
	form.__EVENTTARGET.value = eventTarget;
	form.__EVENTARGUMENT.value = eventArgument;
	form.submit();
}
</script>
