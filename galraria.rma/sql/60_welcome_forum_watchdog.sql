-- Notices of the Welcome tab, the forum and help tree, and the WatchDog web service's counts.

-- Forum messages. MESSAGE_IDENTIFIER numbers a topic "n" and its replies "n.m", "n.m.k"...;
-- TYPE HELP marks the messages of a help tree. The forums themselves are listed in Forums.xml.
CREATE TABLE IF NOT EXISTS forum_message (
	agent_id           integer      NOT NULL REFERENCES agent,
	forum_identifier   integer      NOT NULL,
	message_identifier varchar(50)  NOT NULL,
	message_parent     varchar(50),
	type               varchar(10)  NOT NULL DEFAULT 'FORUM',
	author             varchar(50)  NOT NULL DEFAULT '',
	person_id          integer      NOT NULL DEFAULT 0,
	subject            varchar(256) NOT NULL DEFAULT '',
	message            text         NOT NULL DEFAULT '',
	dated              timestamp    NOT NULL DEFAULT now(),
	PRIMARY KEY (agent_id, forum_identifier, message_identifier)
);

-- Row type for a result that shares a name with an argument.
DROP TYPE IF EXISTS forum_message_row CASCADE;
CREATE TYPE forum_message_row AS ("MESSAGE_IDENTIFIER" varchar, "SUBJECT" varchar, "AUTHOR" varchar,
	"TYPE" varchar, "DATED" timestamp, "MESSAGE" text);

-- A new notice of the login's agent. TYPE BCAST (everyone), ORG (the organisation CLIENT_ID) or
-- SITE (the site SITE_ID); a CLIENT_ID or SITE_ID of 0 is the login's own. It expires a month
-- after it is posted.
CREATE OR REPLACE FUNCTION sds_create_sticky_note("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar, "CLIENT_ID" integer, "SITE_ID" integer, "TYPE" varchar, "MESSAGE" varchar,
	OUT "NOTE_ID" integer, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	INSERT INTO sticky_notes (agent_id, client_id, site_id, person_id, type, message, date_time_expires)
		VALUES ("LOGIN_AGENT_ID", coalesce(nullif("CLIENT_ID", 0), "LOGIN_CLIENT_ID"),
			coalesce(nullif("SITE_ID", 0), "LOGIN_SITE_ID"), "LOGIN_PERSON_ID",
			coalesce("TYPE", 'BCAST'), coalesce("MESSAGE", ''), now() + interval '1 month')
		RETURNING note_id INTO "NOTE_ID";
	"ERRCODE" := 0;
END
$$;

-- Changes the type and text of a notice of the login's agent; a CLIENT_ID or SITE_ID of 0
-- keeps the notice's own. ERRCODE 1 when there is no such notice.
CREATE OR REPLACE FUNCTION sds_update_sticky_note("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar, "CLIENT_ID" integer, "SITE_ID" integer, "NOTE_ID" integer,
	"TYPE" varchar, "MESSAGE" varchar, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	UPDATE sticky_notes SET client_id = coalesce(nullif("CLIENT_ID", 0), client_id),
		site_id = coalesce(nullif("SITE_ID", 0), site_id), type = coalesce("TYPE", type),
		message = coalesce("MESSAGE", message)
	WHERE note_id = "NOTE_ID" AND agent_id = "LOGIN_AGENT_ID";
	"ERRCODE" := CASE WHEN FOUND THEN 0 ELSE 1 END;
END
$$;

-- Messages of a forum of the login's agent: the one MESSAGE_IDENTIFIER names; else the direct
-- replies to MESSAGE_PARENT; else every message of the forum, each topic followed by its replies.
-- LTU keeps only messages dated after it.
CREATE OR REPLACE FUNCTION sds_proc_get_forum_message("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar, "FORUM_IDENTIFIER" integer, "MESSAGE_IDENTIFIER" varchar,
	"MESSAGE_PARENT" varchar DEFAULT NULL, "LTU" timestamp DEFAULT NULL)
RETURNS SETOF forum_message_row LANGUAGE sql STABLE AS $$
	SELECT message_identifier, subject, author, type, dated, message
	FROM forum_message
	WHERE agent_id = "LOGIN_AGENT_ID" AND forum_identifier = "FORUM_IDENTIFIER"
		AND ("MESSAGE_IDENTIFIER" IS NULL OR message_identifier = "MESSAGE_IDENTIFIER")
		AND ("MESSAGE_IDENTIFIER" IS NOT NULL OR "MESSAGE_PARENT" IS NULL
			OR message_parent = "MESSAGE_PARENT")
		AND ("LTU" IS NULL OR dated > "LTU")
	ORDER BY string_to_array(message_identifier, '.')::integer[]
$$;

-- A new topic (MESSAGE_PARENT null) or reply in a forum of the login's agent, written by the
-- login's person; MESSAGE_IDENTIFIER is the new message's number.
CREATE OR REPLACE FUNCTION sds_proc_create_forum_message("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar, "FORUM_IDENTIFIER" integer, "MESSAGE_PARENT" varchar, "AUTHOR" varchar,
	"SUBJECT" varchar, "MESSAGE" varchar, OUT "MESSAGE_IDENTIFIER" varchar, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	SELECT coalesce("MESSAGE_PARENT" || '.', '') || (coalesce(max(split_part(message_identifier, '.',
			coalesce(array_length(string_to_array("MESSAGE_PARENT", '.'), 1), 0) + 1)::integer), 0) + 1)
		INTO "MESSAGE_IDENTIFIER"
	FROM forum_message
	WHERE agent_id = "LOGIN_AGENT_ID" AND forum_identifier = "FORUM_IDENTIFIER"
		AND message_parent IS NOT DISTINCT FROM "MESSAGE_PARENT";
	INSERT INTO forum_message (agent_id, forum_identifier, message_identifier, message_parent,
			author, person_id, subject, message)
		VALUES ("LOGIN_AGENT_ID", "FORUM_IDENTIFIER", "MESSAGE_IDENTIFIER", "MESSAGE_PARENT",
			coalesce("AUTHOR", ''), "LOGIN_PERSON_ID", coalesce("SUBJECT", ''), coalesce("MESSAGE", ''));
	"ERRCODE" := 0;
END
$$;

-- Overwrites the type, author, subject and text of a message; MESSAGE_IDENTIFIER comes back as
-- it went in, ERRCODE 1 when there is no such message.
CREATE OR REPLACE FUNCTION sds_proc_update_forum_message("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar, "FORUM_IDENTIFIER" integer, INOUT "MESSAGE_IDENTIFIER" varchar,
	"TYPE" varchar, "AUTHOR" varchar, "SUBJECT" varchar, "MESSAGE" varchar, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	UPDATE forum_message SET type = coalesce("TYPE", type), author = coalesce("AUTHOR", author),
		subject = coalesce("SUBJECT", subject), message = coalesce("MESSAGE", message)
	WHERE agent_id = "LOGIN_AGENT_ID" AND forum_identifier = "FORUM_IDENTIFIER"
		AND message_identifier = "MESSAGE_IDENTIFIER";
	"ERRCODE" := CASE WHEN FOUND THEN 0 ELSE 1 END;
END
$$;

-- The login's open tickets: those of its agent assigned to its person whose state is not of a
-- closed category (ticket_closed, in 10_tickets.sql).
CREATE OR REPLACE FUNCTION sds_open_for_user("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar)
RETURNS TABLE ("CALL_ID" integer, "CALL_STATUS" varchar, "SHORT_DESCRIPTION" text,
	"DATE_TIME_RAISED" timestamp) LANGUAGE sql STABLE AS $$
	SELECT call_id, call_status, short_description, creationts
	FROM ttcall
	WHERE agent_id = "LOGIN_AGENT_ID" AND assigned_to = "LOGIN_PERSON_ID" AND NOT ticket_closed(call_status)
	ORDER BY call_id
$$;

-- Bars of the WatchDog graph: the login's open tickets (Outstanding) and those of them not yet
-- answered (New Assigned).
CREATE OR REPLACE FUNCTION sds_graph_ticket_summary("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar)
RETURNS TABLE ("X" integer, "Y" integer, "LABEL" varchar) LANGUAGE sql STABLE AS $$
	SELECT 1, count(*)::integer, 'Outstanding'::varchar FROM ttcall
	WHERE agent_id = "LOGIN_AGENT_ID" AND assigned_to = "LOGIN_PERSON_ID" AND NOT ticket_closed(call_status)
	UNION ALL
	SELECT 2, count(*)::integer, 'New Assigned' FROM ttcall
	WHERE agent_id = "LOGIN_AGENT_ID" AND assigned_to = "LOGIN_PERSON_ID" AND NOT ticket_closed(call_status)
		AND first_response_ts IS NULL
	ORDER BY 1
$$;

-- The help forum (0 in Forums.xml): a first section and article on the Welcome tab's notices.
INSERT INTO forum_message (agent_id, forum_identifier, message_identifier, message_parent, type,
		author, subject, message)
	VALUES (100, 0, '1', NULL, 'HELP', 'Helpdesk', 'Helpdesk', ''),
		(100, 0, '1.1', '1', 'HELP', 'Helpdesk', 'Welcome tab', ''),
		(100, 0, '1.1.1', '1.1', 'HELP', 'Helpdesk', 'Notices',
			'The Welcome tab lists the notices meant for you: broadcasts, those of your organisation and those of your site. Hide folds a notice to one line; Show opens it again. Add a notice with the link under the list.')
	ON CONFLICT DO NOTHING;
