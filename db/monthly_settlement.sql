-- The Monthly Settlement page's tables and procedures (MonthlySettlement). Entries are mada_settl_entry
-- (schema.sql). The user id that every procedure takes is recorded where a row is written.

CREATE TABLE sys_param (
    param_id    numeric PRIMARY KEY,
    param_name  varchar(100),
    param_value varchar(200),
    updated_by  numeric,
    updated_at  timestamp
);
INSERT INTO sys_param (param_id, param_name, param_value) VALUES
    (310, 'MADA claim report from date (yyMMdd)', NULL),
    (311, 'MADA claim report to date (yyMMdd)', NULL),
    (320, 'MADA PDF exchange difference limit', '50');

CREATE SCHEMA lookup_getter;
CREATE FUNCTION lookup_getter.get_sys_param(p_param_id numeric) RETURNS varchar AS $$
    SELECT param_value FROM sys_param WHERE param_id = p_param_id
$$ LANGUAGE sql STABLE;

CREATE SCHEMA system_param_editor;
CREATE FUNCTION system_param_editor.edit_parameter(p_current_uid numeric, p_param_id numeric, p_new_value varchar, p_lang varchar,
        OUT p_res_code numeric, OUT p_res_type varchar, OUT p_res_msg varchar) AS $$
BEGIN
    UPDATE sys_param SET param_value = p_new_value, updated_by = p_current_uid, updated_at = now() WHERE param_id = p_param_id;
    IF FOUND THEN
        p_res_code := 0; p_res_type := 'S'; p_res_msg := 'Successful';
    ELSE
        p_res_code := 1; p_res_type := 'E'; p_res_msg := 'No system parameter ' || p_param_id;
    END IF;
END $$ LANGUAGE plpgsql;

-- The MADA monthly settlement PDF files, as the PDF loader left them: PROCESSED or FAILED.
CREATE TABLE mada_pdf_file (
    file_number  numeric PRIMARY KEY,
    file_date    varchar(6) NOT NULL,              -- yyMMdd
    file_name    varchar(200),
    status       varchar(20) NOT NULL,
    processed_at timestamp
);

-- The PDF's summary lines: detail rows of a category, then its "SPSETSUM" row with the net amount
-- and the difference; "Adj Difference In <category>" rows are booked differences.
CREATE TABLE span_settlement_summary (
    summary_id    serial PRIMARY KEY,
    settl_date    varchar(6) NOT NULL,
    file_number   numeric NOT NULL,
    category_code varchar(10) NOT NULL,
    code          varchar(10),
    narrative     varchar(200),
    amount        numeric(18,2) NOT NULL DEFAULT 0,
    status        varchar(20),
    net_amount    numeric(18,2),
    difference    numeric(18,2) NOT NULL DEFAULT 0,
    event_code    varchar(20),
    prd_grp_id    varchar(10),
    created_by    numeric
);

CREATE SCHEMA mada_pdf_loader_processor;

CREATE FUNCTION mada_pdf_loader_processor.get_mm_fileinfo(p_file_date varchar, OUT p_file_number numeric, OUT p_rsp varchar) AS $$
BEGIN
    SELECT file_number INTO p_file_number FROM mada_pdf_file WHERE file_date = p_file_date AND status = 'PROCESSED' ORDER BY file_number DESC LIMIT 1;
    IF FOUND THEN
        p_rsp := 'Successful';
    ELSIF EXISTS (SELECT 1 FROM mada_pdf_file WHERE file_date = p_file_date) THEN
        p_rsp := 'MADA PDF file of ' || p_file_date || ' is not processed, use Re-Process';
    ELSE
        p_rsp := 'No MADA PDF file for ' || p_file_date;
    END IF;
END $$ LANGUAGE plpgsql;

-- Processes the date's failed files again (one of them when p_file_number is given).
CREATE FUNCTION mada_pdf_loader_processor.reprocess_mmpdf(p_file_date varchar, p_file_number varchar, OUT p_rsp varchar) AS $$
BEGIN
    UPDATE mada_pdf_file SET status = 'PROCESSED', processed_at = now()
     WHERE file_date = p_file_date AND status = 'FAILED' AND (coalesce(p_file_number, '') = '' OR file_number::text = p_file_number);
    p_rsp := CASE WHEN FOUND THEN 'Successful' ELSE 'No failed MADA PDF file for ' || p_file_date END;
END $$ LANGUAGE plpgsql;

CREATE FUNCTION mada_pdf_loader_processor.get_mm_settl_summary(p_current_uid numeric, p_date varchar, p_page_size numeric, p_page_num numeric,
        p_lang varchar, p_evnt_code varchar, OUT p_res_code numeric, OUT p_res_type varchar, OUT p_res_msg varchar,
        OUT p_output refcursor, OUT p_total_pages numeric) AS $$
BEGIN
    OPEN p_output FOR
        SELECT settl_date, file_number, category_code, code, narrative, amount,
               CASE WHEN category_code = 'SPSETSUM' THEN net_amount::text ELSE status END AS net_or_status,
               difference, event_code, prd_grp_id
          FROM span_settlement_summary
         WHERE settl_date = p_date AND (p_evnt_code IS NULL OR event_code = p_evnt_code)
         ORDER BY summary_id LIMIT p_page_size OFFSET (p_page_num - 1) * p_page_size;
    SELECT ceil(count(*) / p_page_size) INTO p_total_pages FROM span_settlement_summary
     WHERE settl_date = p_date AND (p_evnt_code IS NULL OR event_code = p_evnt_code);
    p_res_code := 0; p_res_type := 'S'; p_res_msg := 'Successful';
END $$ LANGUAGE plpgsql;

CREATE FUNCTION mada_pdf_loader_processor.get_mm_settl_entry(p_current_uid numeric, p_date varchar, p_page_size numeric, p_page_num numeric,
        p_lang varchar, OUT p_res_code numeric, OUT p_res_type varchar, OUT p_res_msg varchar,
        OUT p_output refcursor, OUT p_total_pages numeric) AS $$
BEGIN
    OPEN p_output FOR
        SELECT entry_id, description, gl_account, branch_code, debit_amt, credit_amt, currency, narrative,
               event_code, file_number, status, auto_entry, cs_gl_code
          FROM mada_settl_entry WHERE settl_date = p_date
         ORDER BY entry_id LIMIT p_page_size OFFSET (p_page_num - 1) * p_page_size;
    SELECT ceil(count(*) / p_page_size) INTO p_total_pages FROM mada_settl_entry WHERE settl_date = p_date;
    p_res_code := 0; p_res_type := 'S'; p_res_msg := 'Successful';
END $$ LANGUAGE plpgsql;

-- Books a category's exchange difference: its "Adj Difference In <category>" summary row and entry.
CREATE FUNCTION mada_pdf_loader_processor.add_exchangediff_entry(p_current_uid numeric, p_settl_date varchar, p_file_number varchar,
        p_evnt_code varchar, p_prd_grp_id varchar, p_amt varchar, p_amt_sign varchar, p_settle_category varchar,
        OUT p_res_code varchar, OUT p_res_type varchar, OUT p_res_msg varchar) AS $$
DECLARE
    v_amount numeric(18,2) := replace(p_amt, ',', '')::numeric;
BEGIN
    INSERT INTO span_settlement_summary (settl_date, file_number, category_code, code, narrative, amount, status, event_code, prd_grp_id, created_by)
    VALUES (p_settl_date, p_file_number::numeric, 'ADJ', 'ADJ', 'Adj Difference In ' || p_settle_category, v_amount, 'Entered', p_evnt_code, p_prd_grp_id, p_current_uid);
    INSERT INTO mada_settl_entry (settl_date, file_number, event_code, description, debit_amt, credit_amt, narrative, status, auto_entry)
    VALUES (p_settl_date, p_file_number::numeric, p_evnt_code || '-ADJ', 'Adj Difference In ' || p_settle_category,
            CASE WHEN p_amt_sign = 'DR' THEN abs(v_amount) ELSE 0 END, CASE WHEN p_amt_sign = 'DR' THEN 0 ELSE abs(v_amount) END,
            'Exchange difference booked by ' || p_current_uid, 'Entered', 'Y');
    p_res_code := '0'; p_res_type := 'S'; p_res_msg := 'Successful';
END $$ LANGUAGE plpgsql;

CREATE SCHEMA visa_settl_info_editor;
CREATE FUNCTION visa_settl_info_editor.delete_settlentry(p_current_uid numeric, p_file_no numeric, p_event_code varchar,
        OUT p_res_code numeric, OUT p_res_type varchar, OUT p_res_msg varchar) AS $$
BEGIN
    DELETE FROM mada_settl_entry WHERE file_number = p_file_no AND event_code = p_event_code;
    IF FOUND THEN
        p_res_code := 0; p_res_type := 'S'; p_res_msg := 'Successful';
    ELSE
        p_res_code := 1; p_res_type := 'E'; p_res_msg := 'No entry ' || p_event_code || ' in file ' || p_file_no;
    END IF;
END $$ LANGUAGE plpgsql;

-- GL status of a file's entries: 001 submitted, 008 rejected, 002 approved. Approval and rejection
-- take a submitted file; an approved file is not submitted again.
CREATE SCHEMA sama_settl_operations;
CREATE FUNCTION sama_settl_operations.submitforaprvl(p_current_uid numeric, p_date varchar, p_status varchar, p_file_number numeric,
        OUT p_res_code numeric, OUT p_res_type varchar, OUT p_res_msg varchar) AS $$
DECLARE
    v_current varchar(3);
BEGIN
    SELECT max(coalesce(cs_gl_code, '')) INTO v_current FROM mada_settl_entry WHERE settl_date = p_date AND file_number = p_file_number;
    p_res_code := 1; p_res_type := 'E';
    IF v_current IS NULL THEN
        p_res_msg := 'No entries for file ' || p_file_number || ' of ' || p_date;
    ELSIF p_status NOT IN ('001', '008', '002') THEN
        p_res_msg := 'Unknown GL status ' || p_status;
    ELSIF p_status = '001' AND v_current = '002' THEN
        p_res_msg := 'File ' || p_file_number || ' is already approved';
    ELSIF p_status IN ('008', '002') AND v_current <> '001' THEN
        p_res_msg := 'File ' || p_file_number || ' is not submitted for approval';
    ELSE
        UPDATE mada_settl_entry SET cs_gl_code = p_status WHERE settl_date = p_date AND file_number = p_file_number;
        p_res_code := 0; p_res_type := 'S';
        p_res_msg := CASE p_status WHEN '001' THEN 'Submitted for approval' WHEN '008' THEN 'Rejected' ELSE 'Approved, GL entries created' END;
    END IF;
END $$ LANGUAGE plpgsql;
