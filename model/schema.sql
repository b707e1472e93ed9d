-- Database objects that the EF model does not create: the sequences that give the keys, and the
-- routines that the module calls by name. Run once after the tables are created
-- (DataContext.EnsureSchemaCreatedAsync).

create sequence if not exists seq_acquaintance;
create sequence if not exists seq_buf;
create sequence if not exists seq_ca_category;
create sequence if not exists seq_classif;
create sequence if not exists seq_delo_blob;
create sequence if not exists seq_doc_exe;
create sequence if not exists seq_doc_sign;
create sequence if not exists seq_doc_who;
create sequence if not exists seq_docprj_rc;
create sequence if not exists seq_dossier;
create sequence if not exists seq_forum;
create sequence if not exists seq_forward;
create sequence if not exists seq_journal;
create sequence if not exists seq_lib_link;
create sequence if not exists seq_ntfy;
create sequence if not exists seq_prj_exec;
create sequence if not exists seq_prj_ref_rubric;
create sequence if not exists seq_prj_ref_send;
create sequence if not exists seq_prj_return;
create sequence if not exists seq_prj_visa_sign;
create sequence if not exists seq_prot_stream_scan;
create sequence if not exists seq_ref_corresp;
create sequence if not exists seq_ref_file;
create sequence if not exists seq_ref_file_access;
create sequence if not exists seq_ref_file_eds;
create sequence if not exists seq_ref_letter;
create sequence if not exists seq_ref_link;
create sequence if not exists seq_ref_rubric;
create sequence if not exists seq_ref_send;
create sequence if not exists seq_ref_soisp;
create sequence if not exists seq_ref_visa;
create sequence if not exists seq_resolution;
create sequence if not exists seq_tolk;
create sequence if not exists seq_user_audit;
create sequence if not exists seq_user_cert_profile;
create sequence if not exists seq_user_cl;

-- The protocol entry of a save: the data context inserts ProtWrite rows through this procedure,
-- stamped with the time of the database.
create or replace procedure write_prot_internal(p_id uuid, p_table_id text, p_oper_id text, p_suboper_id text,
    p_oper_describe text, p_ref_isn bigint, p_oper_comment text, p_user_isn bigint, p_isn_prot_info bigint)
language sql as $$
    insert into prot (table_id, oper_id, suboper_id, oper_describe, ref_isn, time_stamp, user_isn, oper_comment, isn_prot_info)
    values (p_table_id, p_oper_id, p_suboper_id, p_oper_describe, p_ref_isn, localtimestamp, p_user_isn, p_oper_comment, p_isn_prot_info);
$$;

-- The user on whose behalf the session works (read by the database's own routines).
create or replace function pimp_impersonate(p_isn_user bigint) returns void
language sql as $$
    select set_config('delo.isn_user', p_isn_user::text, false);
$$;

-- Deletes a classifier row by its key: physically when nothing refers to it, else logically
-- (deleted = 1) when the table has that flag. The code says which (DEL_PFYSIC, DEL_LOGIC) or
-- DEL_ERROR with the database's message. DEPARTMENT_LIST, the officials of the cabinets, is no table:
-- the official of the due leaves its cabinet.
create or replace function delete_classif(p_table text, p_id text, p_out_grid text)
returns table (code text, message text)
language plpgsql as $$
declare
    v_table text := lower(p_table);
    v_key text;
begin
    if v_table = 'department_list' then
        update department set isn_cabinet = null where due = p_id;
        return query select 'DEL_PFYSIC'::text, null::text;
        return;
    end if;
    select a.attname into v_key
    from pg_index i join pg_attribute a on a.attrelid = i.indrelid and a.attnum = any (i.indkey)
    where i.indrelid = v_table::regclass and i.indisprimary
    limit 1;
    begin
        execute format('delete from %I where %I::text = $1', v_table, v_key) using p_id;
        return query select 'DEL_PFYSIC'::text, null::text;
    exception when foreign_key_violation then
        if exists (select 1 from information_schema.columns where table_name = v_table and column_name = 'deleted') then
            execute format('update %I set deleted = 1 where %I::text = $1', v_table, v_key) using p_id;
            return query select 'DEL_LOGIC'::text, null::text;
        else
            return query select 'DEL_ERROR'::text, sqlerrm;
        end if;
    end;
end;
$$;

-- Rows that name their owner by number alone, with no row of it required: the parameters of the
-- template owner -99 (and of owners that are not users), and users' cabinets, which are kept apart
-- from the cabinets' own life. The EF model relates them for navigation only.
alter table user_parms drop constraint if exists "FK_user_parms_user_cl_isn_user_owner";
alter table user_cabinet drop constraint if exists "FK_user_cabinet_cabinet_isn_cabinet";

-- A link belongs to a registration card (kinds 1-3) or to a project (kind 7) by the same number,
-- IsnRefDoc, told apart by KindDoc: neither owner table is required to hold it.
alter table ref_link drop constraint if exists "FK_ref_link_doc_rc__isn_ref_doc";
alter table ref_link drop constraint if exists "FK_ref_link_prj_rc_isn_ref_doc";

-- An address belongs to an organization or to a citizen by the same number, IsnOwner, told apart by
-- KindOwner: the organization that the model relates it to (ModelBuilderExtensions) is not required.
alter table address drop constraint if exists "FK_address_organiz_cl_isn_owner";

-- A project's row in a dossier is the model's one-to-one navigation; a second row of the project is
-- refused by DosPrjMutationLogic itself (DOSPRJ_DOUBLE_PRJ), not by a unique index.
drop index if exists "IX_dos_prj_isn_prj";

-- What the database does after a resolution is saved (called from the resolution, reply,
-- reminder and repeat logics with the resolution's key and the cabinet the change is made from):
-- the layers of its descendants follow its own layer, and its replies without a plan date take
-- the resolution's plan date.
create or replace function resolution_save(p_isn_resolution bigint, p_cab_isn bigint) returns void
language plpgsql as $$
begin
    with recursive tree (isn_resolution, layer) as (
        select r.isn_resolution, r.layer from resolution r where r.isn_resolution = p_isn_resolution
        union all
        select c.isn_resolution, t.layer + 1
        from resolution c join tree t on c.isn_parent_resolution = t.isn_resolution
        where c.isn_resolution <> c.isn_parent_resolution
    )
    update resolution r set layer = t.layer
    from tree t
    where r.isn_resolution = t.isn_resolution and r.isn_resolution <> p_isn_resolution
      and t.layer is not null and r.layer is distinct from t.layer;

    update reply p set plan_date = r.plan_date
    from resolution r
    where r.isn_resolution = p_isn_resolution and p.isn_resolution = r.isn_resolution
      and p.plan_date is null and r.plan_date is not null;
end;
$$;

-- Finishes the save of a registration card: in registration mode ("registr", a new card or a
-- card registered again) the users of the registering card read the card. The other modes and
-- the flags after the comma (clear_ctrl_res) need nothing more here yet.
create or replace function rc_save(p_isn_doc bigint, p_due_card text, p_isn_cabinet bigint, p_mode text)
returns void
language plpgsql as $$
begin
    if p_isn_doc is null or p_due_card is null then
        return;
    end if;
    if split_part(coalesce(p_mode, ''), ',', 1) = 'registr' then
        insert into doc_rc_read_view (isn_lclassif, isn_doc)
        select distinct uc.isn_lclassif, p_isn_doc
        from user_card uc
        where uc.due = p_due_card
          and not exists (select 1 from doc_rc_read_view v where v.isn_lclassif = uc.isn_lclassif and v.isn_doc = p_isn_doc);
    end if;
end;
$$;

-- The owner flags of a card's journal rows, recomputed after a journal row is saved: the department
-- that now holds the original is the addressee of the latest row of an original (orig_flag not
-- set: copies are journaled with their copy kind), which gets owner_flag 1; every other row of the
-- card gets 0.
create or replace function upd_journal_owner(p_isn_doc bigint)
returns void
language plpgsql as $$
declare
    v_owner bigint;
begin
    select j.isn_journal into v_owner
    from journal j
    where j.isn_doc = p_isn_doc and j.orig_flag is null
    order by j.send_date desc nulls last, j.isn_journal desc
    limit 1;

    update journal j
    set owner_flag = case when j.isn_journal = v_owner then 1 else 0 end
    where j.isn_doc = p_isn_doc
      and j.owner_flag is distinct from case when j.isn_journal = v_owner then 1 else 0 end;
end;
$$;
-- A competitor names its executor department by the department's number alone. (A task's parent
-- and a competitor's task may be a task of any kind, each of its own table: the model links them
-- to the process task, and EF creates no foreign key for them.)
alter table process_task_competitor drop constraint if exists "FK_process_task_competitor_department_isn_exec";

-- Joins the second record of a classifier into the main one (organizations, regions, rubrics,
-- citizens, contacts, reply and execution statuses, project priorities; the table is named by the
-- caller): the rows that refer to the second record by a foreign key, by its key or by its due, are
-- made to refer to the main one, the rows that extend the second one to one (keyed by its key, its
-- extra attributes) go with it, and the second record is deleted. The code is JOIN_OK, or
-- JOIN_ERROR with the reason, and then nothing is changed. The dues referred to are read from the
-- two records themselves; the due arguments are not needed.
create or replace function join_classif(p_classif_name text, p_isn_main bigint, p_isn_second bigint, p_due_main text, p_due_second text)
returns table (code text, message text)
language plpgsql as $$
declare
    v_table regclass := lower(p_classif_name)::regclass;
    v_key text;
    v_ref record;
    v_main text;
    v_second text;
begin
    select a.attname into v_key
    from pg_index i join pg_attribute a on a.attrelid = i.indrelid and a.attnum = any (i.indkey)
    where i.indrelid = v_table and i.indisprimary
    limit 1;
    begin
        if p_isn_main is not distinct from p_isn_second then
            raise exception 'The record % cannot be joined into itself.', p_isn_main;
        end if;
        -- The addresses of the second record (an organization's, kind 106, or a citizen's, 109; no
        -- foreign key names their owner) move to the main one, numbered after its own.
        update address set isn_owner = p_isn_main,
            ordernum = ordernum + (select coalesce(max(a.ordernum), 0) from address a where a.isn_owner = p_isn_main and a.kind_owner = address.kind_owner)
        where isn_owner = p_isn_second and kind_owner = case v_table when 'organiz_cl'::regclass then 106 when 'citizen'::regclass then 109 end;
        for v_ref in
            select c.conrelid::regclass as tbl, a.attname as col, format_type(a.atttypid, a.atttypmod) as col_type, af.attname as ref_col,
                   exists (select 1 from pg_index i where i.indrelid = c.conrelid and i.indisprimary and i.indkey::int2[] = c.conkey) as is_key
            from pg_constraint c
            join pg_attribute a on a.attrelid = c.conrelid and a.attnum = c.conkey[1]
            join pg_attribute af on af.attrelid = c.confrelid and af.attnum = c.confkey[1]
            where c.contype = 'f' and c.confrelid = v_table and cardinality(c.conkey) = 1
        loop
            execute format('select %I::text from %s where %I = $1', v_ref.ref_col, v_table, v_key) into v_main using p_isn_main;
            execute format('select %I::text from %s where %I = $1', v_ref.ref_col, v_table, v_key) into v_second using p_isn_second;
            if v_main is null or v_second is null then
                raise exception 'The record % or % of % is not found.', p_isn_main, p_isn_second, v_table;
            end if;
            if v_ref.tbl = v_table then
                execute format('select %I::text from %s where %I::text = $1 limit 1', v_key, v_table, v_ref.col) into v_second using v_second;
                if v_second is not null then
                    raise exception 'The record % of % has records under it.', p_isn_second, v_table;
                end if;
            elsif v_ref.is_key then
                execute format('delete from %s where %I::text = $1', v_ref.tbl, v_ref.col) using v_second;
            else
                execute format('update %s set %I = $1::%s where %I::text = $2', v_ref.tbl, v_ref.col, v_ref.col_type, v_ref.col) using v_main, v_second;
            end if;
        end loop;
        execute format('delete from %s where %I = $1', v_table, v_key) using p_isn_second;
        if not found then
            raise exception 'The record % of % is not found.', p_isn_second, v_table;
        end if;
        return query select 'JOIN_OK'::text, ''::text;
    exception when others then
        return query select 'JOIN_ERROR'::text, sqlerrm;
    end;
end;
$$;

-- Deletes a registration card logically: the card stays in doc_rc_, marked deleted (1), and is
-- listed in doc_deleted with its docgroup, number and date, the reason, the time and the user on
-- whose behalf the session works (pimp_impersonate), until it is restored or deleted for good.
create or replace function rc_delete_logic(p_isn_doc bigint, p_reason text) returns void
language sql as $$
    update doc_rc_ set deleted = 1 where isn_doc = p_isn_doc;
    insert into doc_deleted (isn_doc, due_docgroup, free_num, doc_date, del_date, reason, isn_user_del)
    select d.isn_doc, d.due_docgroup, d.free_num, d.doc_date, localtimestamp, p_reason,
           nullif(current_setting('delo.isn_user', true), '')::bigint
    from doc_rc_ d
    where d.isn_doc = p_isn_doc;
$$;

-- Restores a logically deleted registration card: it leaves doc_deleted and is no longer marked.
create or replace function rc_restore_logic(p_isn_doc bigint) returns void
language sql as $$
    update doc_rc_ set deleted = 0 where isn_doc = p_isn_doc;
    delete from doc_deleted where isn_doc = p_isn_doc;
$$;

-- Whether the date of a project's visa or signature is protected from a change: with the system
-- parameter PRJ_VS_DATE_PROTECTED on (Y or 1), the stored date is protected when it is older than
-- PRJ_VS_DATE_PROTECTED_PAST_DAYS days (none: older than today), unless the visa's person belongs to
-- the department PRJ_VS_DATE_EXCEPT_DEPT (its number; none: no department is excepted).
create or replace function prj_vs_date_protected(p_isn_prj_visa_sign bigint) returns boolean
language plpgsql as $$
declare
    v_rep_date timestamp;
    v_due_person text;
    v_except bigint;
    v_days bigint;
begin
    if not exists (select 1 from user_parms where isn_user_owner = -99 and upper(parm_name) = 'PRJ_VS_DATE_PROTECTED'
                   and left(parm_value, 1) in ('Y', 'y', '1')) then
        return false;
    end if;
    select rep_date, due_person into v_rep_date, v_due_person from prj_visa_sign where isn_prj_visa_sign = p_isn_prj_visa_sign;
    if v_rep_date is null then
        return false;
    end if;
    select nullif(trim(parm_value), '')::bigint into v_except
    from user_parms where isn_user_owner = -99 and upper(parm_name) = 'PRJ_VS_DATE_EXCEPT_DEPT';
    if v_except is not null and exists (select 1 from department d where d.isn_node = v_except and v_due_person like d.due || '%') then
        return false;
    end if;
    select nullif(trim(parm_value), '')::bigint into v_days
    from user_parms where isn_user_owner = -99 and upper(parm_name) = 'PRJ_VS_DATE_PROTECTED_PAST_DAYS';
    return v_rep_date::date < current_date - coalesce(v_days, 0)::integer;
end;
$$;

-- The tables of the values of an extra attribute, by its owner (the first letter of its status,
-- as the extra fields' mapping reads it): cards and projects (R), citizens (C), rubrics (T),
-- organizations (O). The project table is the second name for cards only.
create or replace function ar_field_tables(p_status text, p_own boolean, p_prj boolean) returns text[]
language sql immutable as $$
    select array_remove(array[
        case when p_own then case left(p_status, 1) when 'R' then 'ar_rc_value' when 'C' then 'ar_citizen_value'
                                                    when 'T' then 'ar_rubric_value' when 'O' then 'ar_organiz_value' end end,
        case when p_prj and left(p_status, 1) = 'R' then 'ar_prj_value' end], null);
$$;

-- Creates the column of a new extra attribute (named by its api name, of its type) on the tables
-- named in the comma-framed list: ",tname," the owner's table, ",prj_tname," the projects' table
-- beside the cards'. 0 when it was created; 1 when the attribute or its type is unknown, 2 when the
-- column is there already. The mode (1 from the caller, a new field) needs nothing more.
create or replace function cr_ar_field(p_isn_ar_descript bigint, p_tables text, p_mode integer) returns integer
language plpgsql as $$
declare
    v ar_descript%rowtype;
    v_type text;
    v_table text;
begin
    select * into v from ar_descript where isn_ar_descript = p_isn_ar_descript;
    if not found then
        return 1;
    end if;
    v_type := case lower(v.ar_type)
        when 'text' then case when v.max_len > 0 then format('varchar(%s)', v.max_len) else 'text' end
        when 'decimal' then case when v.max_len > 0 then format('numeric(%s,%s)', v.max_len, coalesce(v.ar_precision, 0)) else 'numeric' end
        when 'flag' then 'integer'
        when 'date' then 'timestamp'
        when 'datetime' then 'timestamp'
    end;
    if v_type is null then
        return 1;
    end if;
    foreach v_table in array ar_field_tables(v.status, position(',tname,' in p_tables) > 0, position(',prj_tname,' in p_tables) > 0) loop
        execute format('alter table %I add column %I %s', v_table, lower(v.api_name), v_type);
    end loop;
    return 0;
exception when duplicate_column then
    return 2;
end;
$$;

-- Drops the columns of an extra attribute from the tables of its owner and deletes the attribute
-- with its list of values (the logic leaves the attribute's row to this routine). 0 when done, 1
-- when the attribute is unknown.
create or replace function drop_ar_field(p_isn_ar_descript bigint) returns integer
language plpgsql as $$
declare
    v ar_descript%rowtype;
    v_table text;
begin
    select * into v from ar_descript where isn_ar_descript = p_isn_ar_descript;
    if not found then
        return 1;
    end if;
    foreach v_table in array ar_field_tables(v.status, true, true) loop
        execute format('alter table %I drop column if exists %I', v_table, lower(v.api_name));
    end loop;
    delete from ar_value_list where isn_ar_descript = p_isn_ar_descript;
    delete from ar_descript where isn_ar_descript = p_isn_ar_descript;
    return 0;
end;
$$;

-- Moves into the cabinet what an official holds in the folders of other cabinets: the folder items
-- of the projects that the official executes, endorses or signs, or competes for, and of the
-- dossiers of the official's access rows, each into the cabinet's folder of the same kind (items of
-- a kind that the cabinet has no folder of stay where they are).
create or replace function dep_move_to_cabinet(p_due text, p_isn_cabinet bigint) returns void
language plpgsql as $$
begin
    update prj_folder_item i
    set isn_folder = (select min(t.isn_folder) from folder t where t.isn_cabinet = p_isn_cabinet and t.folder_kind = f.folder_kind)
    from folder f
    where f.isn_folder = i.isn_folder and f.isn_cabinet <> p_isn_cabinet
      and exists (select 1 from folder t where t.isn_cabinet = p_isn_cabinet and t.folder_kind = f.folder_kind)
      and (exists (select 1 from prj_exec e where e.isn_prj_exec = i.isn_prj_exec and e.due_person = p_due)
        or exists (select 1 from prj_visa_sign v where v.isn_prj_visa_sign = i.isn_prj_visa_sign and v.due_person = p_due)
        or exists (select 1 from process_task_competitor c join department d on d.isn_node = c.isn_exec
                   where c.isn_process_task_competitor = i.isn_process_task_competitor and d.due = p_due));

    update dos_folder_item i
    set isn_folder = (select min(t.isn_folder) from folder t where t.isn_cabinet = p_isn_cabinet and t.folder_kind = f.folder_kind)
    from folder f, dos_acl a
    where f.isn_folder = i.isn_folder and f.isn_cabinet <> p_isn_cabinet
      and a.isn_dos_acl = i.isn_dos_acl and a.due_dep = p_due
      and exists (select 1 from folder t where t.isn_cabinet = p_isn_cabinet and t.folder_kind = f.folder_kind)
      and not exists (select 1 from dos_folder_item x join folder t on t.isn_folder = x.isn_folder
                      where t.isn_cabinet = p_isn_cabinet and x.isn_dos_acl = i.isn_dos_acl);
end;
$$;

-- What the database does after a user record is saved: the user reads the registration cards
-- registered in the user's cards (as rc_save gives a new card to the users of its card).
create or replace function user_save(p_isn_user bigint) returns void
language sql as $$
    insert into doc_rc_read_view (isn_lclassif, isn_doc)
    select distinct p_isn_user, r.isn_doc
    from user_card uc
    join department d on d.due = uc.due
    join doc_rc_ r on r.isn_card_reg = d.isn_node
    where uc.isn_lclassif = p_isn_user
      and not exists (select 1 from doc_rc_read_view v where v.isn_lclassif = p_isn_user and v.isn_doc = r.isn_doc);
$$;

-- Copies the parameters of one owner (-99: the template) to another as the given user. The mode
-- 2 (the one the logic uses) keeps what the receiver has already: only the parameters it lacks are
-- copied.
create or replace function copy_user_parm(p_isn_who bigint, p_isn_from bigint, p_isn_to bigint, p_mode bigint) returns void
language sql as $$
    insert into user_parms (isn_user_owner, parm_name, parm_value, parm_group)
    select p_isn_to, f.parm_name, f.parm_value, f.parm_group
    from user_parms f
    where f.isn_user_owner = p_isn_from
      and not exists (select 1 from user_parms t where t.isn_user_owner = p_isn_to and upper(t.parm_name) = upper(f.parm_name));
$$;

-- Finishes the save of a project draft or of its rows (executors, visas and signatures, returns):
-- the users whose department is an executor or a visa/sign person of the draft read it.
create or replace function prj_save(p_isn_prj bigint) returns void
language plpgsql as $$
begin
    insert into prj_rc_read_view (isn_lclassif, isn_prj)
    select distinct u.isn_lclassif, p_isn_prj
    from user_cl u
    where u.due_dep in (select e.due_person from prj_exec e where e.isn_prj = p_isn_prj
                        union select v.due_person from prj_visa_sign v where v.isn_prj = p_isn_prj)
      and not exists (select 1 from prj_rc_read_view r where r.isn_lclassif = u.isn_lclassif and r.isn_prj = p_isn_prj);
end;
$$;

-- The names of the system protocol's entries that the module writes (ProtWrite.Write and the data
-- helper's WriteProtAsync), by table, operation and sub-operation: a protocol row needs its name.
insert into prot_name (table_id, oper_id, suboper_id, describtion) values
    ('D', 'D', 'D', 'Card deleted'),
    ('D', 'U', 'U', 'Card changed'),
    ('D', 'U', 'D', 'Card: a file removed'),
    ('DOS', 'I', 'I', 'Dossier added'),
    ('DOS', 'U', 'I', 'Dossier: a row added'),
    ('DOS', 'U', 'U', 'Dossier changed'),
    ('DOS', 'U', 'D', 'Dossier: a row removed'),
    ('DOS', 'D', 'D', 'Dossier deleted'),
    ('DOS', 'F', 'D', 'Dossier removed from a folder'),
    ('DSC', 'I', 'I', 'Dossier status added'),
    ('DSC', 'U', 'U', 'Dossier status changed'),
    ('MIP', 'I', 'I', 'MIPA digest added'),
    ('MIP', 'U', 'U', 'MIPA digest changed'),
    ('MIP', 'D', 'D', 'MIPA digest deleted'),
    ('R', 'U', 'I', 'Resolution: a repeat added'),
    ('R', 'U', 'U', 'Resolution: a repeat changed'),
    ('R', 'U', 'D', 'Resolution: a repeat removed'),
    ('P', 'I', 'I', 'Project: an entry added'),
    ('P', 'U', 'U', 'Project changed'),
    ('P', 'D', 'D', 'Project: an entry removed'),
    ('TAG', 'I', 'I', 'Tag added'),
    ('TAG', 'U', 'U', 'Tag changed'),
    ('TAG', 'D', 'D', 'Tag deleted'),
    ('I', 'U', 'I', 'Organization: a tag added'),
    ('I', 'U', 'D', 'Organization: a tag removed'),
    ('Z', 'U', 'I', 'Correspondent: a tag added'),
    ('Z', 'U', 'D', 'Correspondent: a tag removed'),
    ('C', 'U', 'I', 'Citizen: a tag added'),
    ('C', 'U', 'D', 'Citizen: a tag removed'),
    ('RUB', 'U', 'I', 'Rubric: a tag added'),
    ('RUB', 'U', 'D', 'Rubric: a tag removed')
on conflict do nothing;

-- A file's signature count (ref_file.eds_cnt, read by the rules of signature checks) follows its
-- signatures as they are added and removed.
create or replace function ref_file_eds_cnt() returns trigger
language plpgsql as $$
declare
    v_isn_ref_file bigint := case when tg_op = 'DELETE' then old.isn_ref_file else new.isn_ref_file end;
begin
    update ref_file set eds_cnt = (select count(*) from ref_file_eds e where e.isn_ref_file = v_isn_ref_file)
    where isn_ref_file = v_isn_ref_file;
    return null;
end;
$$;
create or replace trigger ref_file_eds_cnt after insert or delete on ref_file_eds
for each row execute function ref_file_eds_cnt();

-- The file types that the logic names by their keys: 1, a document's main file.
insert into file_type_cl (isn_lclassif, classif_name) values (1, 'Main file') on conflict do nothing;
-- The project stage that the logic names by its key: 10, stage 9, a project registered as a card.
insert into prj_stage_cl (isn_lclassif, prj_stage, classif_name) values (10, 9, 'Registered') on conflict do nothing;
-- The counter of the projects' registration numbers, which the logic names by its table (IPrjRc).
insert into autonum_ctrl (tab_name, value) values ('IPrjRc', 0) on conflict do nothing;
-- The statuses of a process task (TaskStatusCode): in work and taken are open; completed, completed
-- automatically and cancelled are final.
insert into process_task_status_cl (isn_lclassif, is_final) values (1, 0), (2, 0), (3, 1), (4, 1), (5, 1) on conflict do nothing;

-- Who reads a resolution: the users who read its card.
drop table if exists resolution_read_short_view;
create view resolution_read_short_view as
    select v.isn_lclassif, r.isn_resolution from resolution r join doc_rc_read_view v on v.isn_doc = r.isn_ref_doc;

-- Who reads a dossier: the users whose dossier-work departments (function 14) lie over or under a department of its access rows.
drop table if exists dossier_read_view;
create view dossier_read_view as
    select distinct u.isn_lclassif, a.isn_dossier from dos_acl a join user_dep u on u.func_num = 14 and (starts_with(a.due_dep, u.due) or starts_with(u.due, a.due_dep));

-- The record that a link names: a card by its key and kind, or a project (kind 7).
drop table if exists ref_link_owner;
create view ref_link_owner as
    select isn_doc as isn_linked_doc, kind_doc as kind_linked_doc, due_docgroup, free_num, doc_date from doc_rc_
    union all select isn_prj, 7, due_docgroup, free_num, prj_date from prj_rc;

-- The registry of objects that the event queue names by table: a card (4, a document, as the queue
-- writer names it) and a web session (our number).
insert into briraria_object (isn_briraria_objects, object_name, comments, name_isn) values
    (4, 'DOC_RC_', 'Registration card', 'ISN_DOC'),
    (300, 'WAPI_SESSION', 'Web session', 'ISL_SID')
on conflict do nothing;
