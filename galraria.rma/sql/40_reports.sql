-- Reports and charts of the Reports tab: the ticket reports, the billing breakdown, the access
-- log, the agent report and the chart series. Tickets are reported when they were raised between
-- START_DATE and END_DATE (to the end of its second: the pane's dates are in whole seconds); a
-- ticket is active while its status is not a closed one (ticket_closed). CLIENTS and SITES are a
-- comma list of ids, or ALL, 0 or empty for every one. A login sees the tickets ticket_visible
-- lets it see.

-- The agent details a new-agent sign-up keeps (read by the agent report).
ALTER TABLE agent ADD COLUMN IF NOT EXISTS referrer_path text NOT NULL DEFAULT '';
ALTER TABLE agent ADD COLUMN IF NOT EXISTS contact_name text NOT NULL DEFAULT '';
ALTER TABLE agent ADD COLUMN IF NOT EXISTS original_email text NOT NULL DEFAULT '';
ALTER TABLE agent ADD COLUMN IF NOT EXISTS contact_phone text NOT NULL DEFAULT '';

-- Row types for results that share a name with an argument.
DROP TYPE IF EXISTS report_ticket_row CASCADE;
CREATE TYPE report_ticket_row AS ("TICKET_NO" integer, "CUSTOMER_SITE" varchar, "ABSTRACT" text,
	"TICKET_STATUS" varchar, "ASSIGNED_TO" text, "CATEGORY" varchar, "SEVERITY" varchar, "AGE" integer);

-- Is the id one of a comma list of ids (ALL, 0 or empty: every id)?
CREATE OR REPLACE FUNCTION report_in_list(id integer, list varchar)
RETURNS boolean LANGUAGE sql IMMUTABLE AS $$
	SELECT coalesce(list, '') IN ('', '0') OR upper(list) = 'ALL'
		OR id::text = ANY (string_to_array(replace(list, ' ', ''), ','))
$$;

-- The tickets the login may see that were raised between the two times.
CREATE OR REPLACE FUNCTION report_tickets("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"START_DATE" timestamp, "END_DATE" timestamp)
RETURNS SETOF ttcall LANGUAGE sql STABLE AS $$
	SELECT * FROM ttcall t
	WHERE ticket_visible(t, "LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID", "LOGIN_PERSON_ID",
			"USERAUTH")
		AND t.creationts >= "START_DATE"
		AND t.creationts < date_trunc('second', "END_DATE") + interval '1 second'
$$;

-- A report row of a ticket: its site, owner and age in days.
CREATE OR REPLACE FUNCTION report_ticket(t ttcall)
RETURNS report_ticket_row LANGUAGE sql STABLE AS $$
	SELECT t.call_id, coalesce(s.site_name, ''), t.short_description, t.call_status,
		coalesce(trim(p.forenames || ' ' || p.last_name), ''), t.call_class, t.call_priority,
		extract(day FROM coalesce(t.date_time_closed, now()::timestamp) - t.creationts)::integer
	FROM (SELECT 1) one
		LEFT JOIN site s ON s.site_id = t.site_id
		LEFT JOIN person p ON p.person_id = t.assigned_to
$$;

-- The active tickets of the organisations CLIENTS and sites SITES owned by ASSIGNED_TO (0: anyone).
CREATE OR REPLACE FUNCTION sds_report_activetickets("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar, "START_DATE" timestamp, "END_DATE" timestamp, "CLIENTS" varchar,
	"SITES" varchar, "ASSIGNED_TO" integer, "GROUP_BY" varchar)
RETURNS SETOF report_ticket_row LANGUAGE sql STABLE AS $$
	SELECT (report_ticket(t)).*
	FROM report_tickets("LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID", "LOGIN_PERSON_ID",
		"USERAUTH", "START_DATE", "END_DATE") t
	WHERE NOT ticket_closed(t.call_status) AND report_in_list(t.client_id, "CLIENTS")
		AND report_in_list(t.site_id, "SITES") AND "ASSIGNED_TO" IN (0, t.assigned_to)
	ORDER BY t.call_id
$$;

-- The tickets of the organisations CLIENTS and sites SITES owned by ASSIGNED_TO (0: anyone) whose
-- status is in STATE_LIST (a comma list; ALL or empty: any), and with GROUP_BY CATEGORY, SEVERITY,
-- STATUS or TYPE, those whose class, priority, status or type is GROUP_ARG.
CREATE OR REPLACE FUNCTION sds_report_activetickets_advanced("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar, "START_DATE" timestamp, "END_DATE" timestamp, "CLIENTS" varchar,
	"SITES" varchar, "ASSIGNED_TO" integer, "GROUP_BY" varchar, "GROUP_ARG" varchar,
	"STATE_LIST" varchar)
RETURNS SETOF report_ticket_row LANGUAGE sql STABLE AS $$
	SELECT (report_ticket(t)).*
	FROM report_tickets("LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID", "LOGIN_PERSON_ID",
		"USERAUTH", "START_DATE", "END_DATE") t
	WHERE report_in_list(t.client_id, "CLIENTS") AND report_in_list(t.site_id, "SITES")
		AND "ASSIGNED_TO" IN (0, t.assigned_to)
		AND (coalesce("STATE_LIST", '') IN ('', 'ALL')
			OR t.call_status = ANY (string_to_array(replace("STATE_LIST", ' ', ''), ',')))
		AND CASE upper(coalesce("GROUP_BY", ''))
			WHEN 'CATEGORY' THEN t.call_class = "GROUP_ARG"
			WHEN 'SEVERITY' THEN t.call_priority = "GROUP_ARG"
			WHEN 'STATUS' THEN t.call_status = "GROUP_ARG"
			WHEN 'TYPE' THEN t.call_type = "GROUP_ARG"
			ELSE true END
	ORDER BY t.call_id
$$;

-- One row per note with effort (minutes) added between the two times to a ticket of the
-- organisations CLIENTS and sites SITES, grouped by ticket.
CREATE OR REPLACE FUNCTION sds_report_billing("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar, "START_DATE" timestamp, "END_DATE" timestamp, "CLIENTS" varchar,
	"SITES" varchar, "ASSIGNED_TO" integer, "GROUP_BY" varchar)
RETURNS TABLE ("TICKET_NO" integer, "ABSTRACT" text, "AUTHOR_FORENAMES" varchar,
	"AUTHOR_LAST_NAME" varchar, "DATE_NOTE_ADDED" timestamp, "PRIORITY_WHEN_NOTED" varchar,
	"NOTE_TEXT" text, "CUSTOMER_SITE" varchar, "HRS_EFFORT_TO_ADD" integer)
LANGUAGE sql STABLE AS $$
	SELECT t.call_id, t.short_description, coalesce(p.forenames, ''), coalesce(p.last_name, ''),
		n.created_date_time, coalesce(nullif(n.priority_when_noted, ''), t.call_priority),
		n.note_text, coalesce(s.site_name, ''), n.hrs_effort_to_add
	FROM support_call_notes n JOIN ttcall t ON t.call_id = n.call_id
		LEFT JOIN person p ON p.person_id = t.raised_by_person_id
		LEFT JOIN site s ON s.site_id = t.site_id
	WHERE t.agent_id = "LOGIN_AGENT_ID" AND n.hrs_effort_to_add <> 0
		AND n.created_date_time >= "START_DATE"
		AND n.created_date_time < date_trunc('second', "END_DATE") + interval '1 second'
		AND report_in_list(t.client_id, "CLIENTS") AND report_in_list(t.site_id, "SITES")
		AND "ASSIGNED_TO" IN (0, t.assigned_to)
	ORDER BY t.call_id, n.created_date_time
$$;

-- The sign-in attempts between the two times, for the agent SPECIFIC_AGENT_ID (0: the login's).
CREATE OR REPLACE FUNCTION sds_get_access_log("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"START_DATE" timestamp, "END_DATE" timestamp, "SPECIFIC_AGENT_ID" integer)
RETURNS TABLE ("ACCESS_TIME" timestamp, "USERNAME" varchar, "IP_ADDRESS" varchar,
	"PERSON_ID" integer, "RESULT" text)
LANGUAGE sql STABLE AS $$
	SELECT access_time, username, ip_address, person_id,
		CASE WHEN person_id > 0 THEN 'Signed in' ELSE 'Refused' END
	FROM access_log
	WHERE agent_id = CASE WHEN "SPECIFIC_AGENT_ID" = 0 THEN "LOGIN_AGENT_ID" ELSE "SPECIFIC_AGENT_ID" END
		AND access_time >= "START_DATE"
		AND access_time < date_trunc('second', "END_DATE") + interval '1 second'
	ORDER BY access_time
$$;

-- For each DAY, MONTH or YEAR from argStartDate to argEndDate ('YYYYMMDD HH24:MI', to the end of
-- that minute), the number of tickets in one of the statuses of argStates ('::S1::S2::') raised
-- from the start to the end of that period: LABEL names the period, X counts them from 1.
CREATE OR REPLACE FUNCTION sds_chart_accumulative_stats("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar, "argStates" varchar, "argStartDate" varchar, "argEndDate" varchar,
	"argClientList" varchar, "argSiteList" varchar, "argGroupBy" varchar)
RETURNS TABLE ("LABEL" text, "X" integer, "Y" integer) LANGUAGE sql STABLE AS $$
	WITH range AS (
		SELECT to_timestamp("argStartDate", 'YYYYMMDD HH24:MI')::timestamp AS first,
			to_timestamp("argEndDate", 'YYYYMMDD HH24:MI')::timestamp + interval '59.999 seconds' AS last,
			CASE upper("argGroupBy") WHEN 'DAY' THEN 'day' WHEN 'YEAR' THEN 'year' ELSE 'month' END AS unit),
	periods AS (
		SELECT p, row_number() OVER (ORDER BY p)::integer AS x, range.*
		FROM range, generate_series(date_trunc(range.unit, range.first), range.last,
			('1 ' || range.unit)::interval) p)
	SELECT to_char(p, CASE unit WHEN 'day' THEN 'DD Mon' WHEN 'year' THEN 'YYYY' ELSE 'Mon YYYY' END),
		x,
		(SELECT count(*) FROM report_tickets("LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID",
				"LOGIN_PERSON_ID", "USERAUTH", first, least(last, p + ('1 ' || unit)::interval)) t
			WHERE position('::' || t.call_status || '::' IN "argStates") > 0
				AND report_in_list(t.client_id, "argClientList")
				AND report_in_list(t.site_id, "argSiteList"))::integer
	FROM periods ORDER BY x
$$;

-- The active tickets of each priority (10, 20, 30) assigned to the login (LABEL, X from 1, Y).
CREATE OR REPLACE FUNCTION sds_graph_tickets_by_severity("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar, "CLIENT_ID" integer, "SITE_ID" integer, "PERSON_ID" integer)
RETURNS TABLE ("LABEL" text, "X" integer, "Y" integer) LANGUAGE sql STABLE AS $$
	SELECT v.label, v.x, (SELECT count(*) FROM ttcall t
			WHERE t.agent_id = "LOGIN_AGENT_ID" AND t.assigned_to = "LOGIN_PERSON_ID"
				AND t.call_priority = v.code AND NOT ticket_closed(t.call_status)
				AND "CLIENT_ID" IN (0, t.client_id) AND "SITE_ID" IN (0, t.site_id))::integer
	FROM (VALUES ('Low', 1, '10'), ('Medium', 2, '20'), ('High', 3, '30')) v (label, x, code)
	ORDER BY v.x
$$;

-- The active tickets of each priority (10, 20, 30) raised by the login (LABEL, X from 1, Y).
CREATE OR REPLACE FUNCTION sds_graph_raised_tickets_by_severity("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar, "CLIENT_ID" integer, "SITE_ID" integer, "PERSON_ID" integer)
RETURNS TABLE ("LABEL" text, "X" integer, "Y" integer) LANGUAGE sql STABLE AS $$
	SELECT v.label, v.x, (SELECT count(*) FROM ttcall t
			WHERE t.agent_id = "LOGIN_AGENT_ID" AND t.raised_by_person_id = "LOGIN_PERSON_ID"
				AND t.call_priority = v.code AND NOT ticket_closed(t.call_status)
				AND "CLIENT_ID" IN (0, t.client_id) AND "SITE_ID" IN (0, t.site_id))::integer
	FROM (VALUES ('Low', 1, '10'), ('Medium', 2, '20'), ('High', 3, '30')) v (label, x, code)
	ORDER BY v.x
$$;

-- The agents created between the two times (SPECIFIC_AGENT_ID 0: every one).
CREATE OR REPLACE FUNCTION sds_get_agent_report("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"START_DATE" timestamp, "END_DATE" timestamp, "SPECIFIC_AGENT_ID" integer)
RETURNS TABLE ("AGENT_ID" integer, "AgentName" varchar, "AgentDescription" varchar,
	"AgentLivery" varchar, "REFERRER_PATH" text, "CONTACT_NAME" text, "ORIGINAL_EMAIL" text,
	"CONTACT_PHONE" text, "DATETIME_CREATED" timestamp)
LANGUAGE sql STABLE AS $$
	SELECT agent_id, agent_name, agent_description, agent_livery, referrer_path, contact_name,
		original_email, contact_phone, datetime_created
	FROM agent
	WHERE "SPECIFIC_AGENT_ID" IN (0, agent_id) AND datetime_created >= "START_DATE"
		AND datetime_created < date_trunc('second', "END_DATE") + interval '1 second'
	ORDER BY agent_id
$$;
