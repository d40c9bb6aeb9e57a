-- Mail: the notification scheduler (auto-messages, the notification queue), tickets and notes
-- from inbound mail, the password reminder, self-registration and the new agent sign-up.
-- Same conventions as 02_functions.sql.

-- The agent's contact from the sign-up form, and the mail server its notifications go through
-- (empty: the smtpserver setting).
ALTER TABLE agent ADD COLUMN IF NOT EXISTS contact_name      text NOT NULL DEFAULT '';
ALTER TABLE agent ADD COLUMN IF NOT EXISTS original_email    text NOT NULL DEFAULT '';
ALTER TABLE agent ADD COLUMN IF NOT EXISTS contact_phone     text NOT NULL DEFAULT '';
ALTER TABLE agent ADD COLUMN IF NOT EXISTS address           text NOT NULL DEFAULT '';
ALTER TABLE agent ADD COLUMN IF NOT EXISTS referrer_path     text NOT NULL DEFAULT '';
ALTER TABLE agent ADD COLUMN IF NOT EXISTS smtp_server       text NOT NULL DEFAULT '';
ALTER TABLE agent ADD COLUMN IF NOT EXISTS smtp_username     text NOT NULL DEFAULT '';
ALTER TABLE agent ADD COLUMN IF NOT EXISTS smtp_password     text NOT NULL DEFAULT '';
ALTER TABLE agent ADD COLUMN IF NOT EXISTS bcc_notifications text NOT NULL DEFAULT '';

DROP TYPE IF EXISTS notification_row CASCADE;
CREATE TYPE notification_row AS ("AGENT_ID" integer, "AGENT_NAME" varchar,
	"AGENT_DESCRIPTION" varchar, "SITE" varchar, "ORGANISATION" varchar, "CALL_ID" integer,
	"ABSTRACT" text, "MESSAGE" text, "REASON_CODE" varchar, "STATUS" varchar, "EMAIL" text,
	"SMS_NUMBER" varchar, "SALUTATION" text, "ASSIGNED_TO_NAME" text, "SEVERITY" varchar,
	"JOB_STATE" varchar, "DESTINATION" varchar, "SUPPORT_EMAIL" varchar, "SUPPORT_PHONE" varchar,
	"SUPPORT_MESSAGE" varchar, "SMTP_SERVER" text, "BCC_NOTIFICATIONS" text,
	"SMTP_USERNAME" text, "SMTP_PASSWORD" text);

-- A system note on the ticket, once per reference (JA, JB, IR): a second call with the same
-- reference adds nothing. The note is queued as a notification of that reason code to the
-- ticket's owner, or to the agent's support address when nobody owns it.
CREATE OR REPLACE FUNCTION sds_create_auto_message("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar, "CallId" integer, "NoteText" varchar, "NoteReference" varchar,
	OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	"ERRCODE" := 0;
	IF EXISTS (SELECT 1 FROM support_call_notes
			WHERE call_id = "CallId" AND note_reference = "NoteReference") THEN
		RETURN;
	END IF;
	INSERT INTO support_call_notes (call_id, note_type, note_text, note_reference)
		SELECT call_id, 'INFO', "NoteText", "NoteReference" FROM ttcall WHERE call_id = "CallId";
	INSERT INTO notification (agent_id, call_id, person_id, email, reason_code, message)
		SELECT t.agent_id, t.call_id, t.assigned_to,
			coalesce(nullif(p.e_mail_address, ''), a.support_email), "NoteReference", "NoteText"
		FROM ttcall t JOIN agent a ON a.agent_id = t.agent_id
			LEFT JOIN person p ON p.person_id = t.assigned_to
		WHERE t.call_id = "CallId";
END
$$;

-- The notifications waiting to be sent, with their ticket and agent; the ones returned are
-- marked SENT.
CREATE OR REPLACE FUNCTION sds_get_notifications("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar)
RETURNS SETOF notification_row LANGUAGE sql AS $$
	WITH sent AS (
		UPDATE notification SET status = 'SENT', sent_ts = now()
		WHERE status = 'WAITING' RETURNING *)
	SELECT n.agent_id, a.agent_name, a.agent_description, coalesce(s.site_name, ''),
		coalesce(c.client_name, ''), n.call_id, coalesce(t.short_description, ''), n.message,
		n.reason_code, n.status, n.email, n.sms_number,
		coalesce(trim(p.forenames || ' ' || p.last_name), ''),
		coalesce(trim(o.forenames || ' ' || o.last_name), ''), coalesce(t.call_priority, ''),
		coalesce(t.call_status, ''), n.destination, a.support_email, a.support_phone,
		a.support_message, a.smtp_server, a.bcc_notifications, a.smtp_username, a.smtp_password
	FROM sent n JOIN agent a ON a.agent_id = n.agent_id
		LEFT JOIN ttcall t ON t.call_id = n.call_id
		LEFT JOIN client c ON c.client_id = t.client_id
		LEFT JOIN site s ON s.site_id = t.site_id
		LEFT JOIN person p ON p.person_id = n.person_id
		LEFT JOIN person o ON o.person_id = t.assigned_to
	ORDER BY n.notification_id
$$;

-- A new ticket of the agent from an inbound mail: raised by the agent's person with that
-- e-mail address, else by the person whose id is the system parameter
-- SP_ANON_EMAIL_RAISEDBY_DEF. NewCallId is 0 when there is neither.
CREATE OR REPLACE FUNCTION sds_insert_email_tt("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar, "MSG_FROM" varchar, "MSG_SUBJECT" varchar, "MSG_MESSAGE" varchar,
	"TT_CLASS" varchar, "TT_TYPE" varchar, OUT "NewCallId" integer, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
DECLARE
	raiser person%ROWTYPE;
BEGIN
	SELECT p.* INTO raiser
	FROM person p JOIN client c ON c.client_id = p.client_id
	WHERE c.agent_id = "LOGIN_AGENT_ID" AND p.access_status_domain_code NOT IN ('DISABLED', 'DELETED')
		AND (lower(p.e_mail_address) = lower("MSG_FROM")
			OR p.person_id::text = (SELECT parameter_value FROM system_parameter
				WHERE upper(parameter_name) = 'SP_ANON_EMAIL_RAISEDBY_DEF' AND agent_id = 0
					AND client_id = 0 AND site_id = 0))
	ORDER BY lower(p.e_mail_address) = lower("MSG_FROM") DESC LIMIT 1;
	"NewCallId" := 0;
	IF raiser.person_id IS NOT NULL THEN
		INSERT INTO ttcall (agent_id, client_id, site_id, raised_by_person_id, call_type, call_class,
				call_status, call_priority, short_description, full_description, email_from)
			VALUES ("LOGIN_AGENT_ID", raiser.client_id, raiser.site_id, raiser.person_id, 'TT',
				left("TT_CLASS", 10), 'NEW', '10', "MSG_SUBJECT", "MSG_MESSAGE", "MSG_FROM")
			RETURNING call_id INTO "NewCallId";
		PERFORM ticket_history_add("NewCallId", raiser.person_id);
	END IF;
	"ERRCODE" := 0;
END
$$;

-- A note from an inbound mail on a ticket of the agent; NOTE_ID is 0 when there is no such
-- ticket.
CREATE OR REPLACE FUNCTION sds_create_email_job_note("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar, "CALL_ID" integer, "FROM" varchar, "SUBJECT" varchar, "MESSAGE" varchar,
	"ATTACHMENTID" varchar, "ATTACHMENT" varchar, OUT "NOTE_ID" integer, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	INSERT INTO support_call_notes (call_id, note_text, note_reference, attachment_id, attachment,
			email_from, email_subject)
		SELECT call_id, "MESSAGE", 'EMAIL', "ATTACHMENTID", "ATTACHMENT", "FROM", "SUBJECT"
		FROM ttcall WHERE call_id = "CALL_ID" AND agent_id = "LOGIN_AGENT_ID"
		RETURNING note_id INTO "NOTE_ID";
	UPDATE ttcall SET date_time_last_modified = now() WHERE call_id = "CALL_ID";
	"NOTE_ID" := coalesce("NOTE_ID", 0);
	"ERRCODE" := 0;
END
$$;

-- RESULT is the id of the agent's person with this username (any letter case) whose
-- organisation, site and account are not disabled or deleted; 0 if none.
CREATE OR REPLACE FUNCTION sds_get_personid("AGENT_ID" integer, "USERNAME" varchar,
	OUT "RESULT" integer, OUT "ERRCODE" integer)
LANGUAGE sql STABLE AS $$
	SELECT coalesce(max(p.person_id), 0), 0
	FROM person p JOIN client c ON c.client_id = p.client_id JOIN site s ON s.site_id = p.site_id
	WHERE c.agent_id = "AGENT_ID" AND lower(p.username) = lower("USERNAME")
		AND p.access_status_domain_code NOT IN ('DISABLED', 'DELETED')
		AND c.status NOT IN ('DISABLED', 'DELETED') AND s.site_status NOT IN ('DISABLED', 'DELETED')
$$;

-- A self-registered person of the organisation and site, disabled until confirmed.
CREATE OR REPLACE FUNCTION sds_insert_new_registration("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar, "CLIENT_ID" integer, "SITE_ID" integer, "USERNAME" varchar,
	"PASSWORD" varchar, "FIRST_NAME" varchar, "LAST_NAME" varchar,
	OUT "NEW_PERSON_ID" integer, OUT "ERRCODE" integer)
LANGUAGE sql AS $$
	INSERT INTO person (client_id, site_id, username, password, forenames, last_name,
			access_status_domain_code)
		VALUES ("CLIENT_ID", "SITE_ID", "USERNAME", "PASSWORD", "FIRST_NAME", "LAST_NAME", 'DISABLED')
		RETURNING person_id, 0
$$;

-- Enables a registered person; ERRCODE 1 when there is no such person.
CREATE OR REPLACE FUNCTION sds_confirm_person("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar, "PERSON_ID" integer, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	UPDATE person SET access_status_domain_code = 'ENABLED' WHERE person_id = "PERSON_ID";
	"ERRCODE" := CASE WHEN FOUND THEN 0 ELSE 1 END;
END
$$;

-- A new agent with its support organisation, site and system administrator (the applicant).
CREATE OR REPLACE FUNCTION sds_create_new_agent("AGENT_NAME" varchar, "AGENT_DESCRIPTION" varchar,
	"ADMIN_USERNAME" varchar, "ADMIN_PASSWORD" varchar, "ADDRESS" varchar, "INITIALS" varchar,
	"FORENAMES" varchar, "LAST_NAME" varchar, "EMAIL_ADDRESS" varchar, "CONTACT_PHONE" varchar,
	"REFERRER_PATH" varchar, OUT "NEW_AGENT_ID" integer, OUT "NEW_CLIENT_ID" integer,
	OUT "NEW_SITE_ID" integer, OUT "NEW_PERSON_ID" integer, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	LOCK TABLE agent IN EXCLUSIVE MODE;
	INSERT INTO agent (agent_id, agent_name, agent_description, support_email, contact_name,
			original_email, contact_phone, address, referrer_path)
		SELECT max(agent_id) + 1, left("AGENT_NAME", 50), left("AGENT_DESCRIPTION", 100),
			left("EMAIL_ADDRESS", 50), "FORENAMES", "EMAIL_ADDRESS", "CONTACT_PHONE", "ADDRESS",
			"REFERRER_PATH"
		FROM agent
		RETURNING agent_id INTO "NEW_AGENT_ID";
	INSERT INTO client (agent_id, client_name, type) VALUES ("NEW_AGENT_ID", "AGENT_NAME", 'SUPP')
		RETURNING client_id INTO "NEW_CLIENT_ID";
	INSERT INTO site (client_id, site_type, site_name, address)
		VALUES ("NEW_CLIENT_ID", 'SUPP', "AGENT_NAME", "ADDRESS")
		RETURNING site_id INTO "NEW_SITE_ID";
	INSERT INTO person (client_id, site_id, username, password, initials, forenames, last_name,
			e_mail_address, contact_phone, access_level_domain_code, profile_domain_code,
			person_type_domain_code)
		VALUES ("NEW_CLIENT_ID", "NEW_SITE_ID", "ADMIN_USERNAME", "ADMIN_PASSWORD", "INITIALS",
			"FORENAMES", "LAST_NAME", "EMAIL_ADDRESS", "CONTACT_PHONE", 'SYSADM', 'ALL', 'SUPP')
		RETURNING person_id INTO "NEW_PERSON_ID";
	"ERRCODE" := 0;
END
$$;
