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
-- DEL_ERROR with the database's message.
create or replace function delete_classif(p_table text, p_id text, p_out_grid text)
returns table (code text, message text)
language plpgsql as $$
declare
    v_table text := lower(p_table);
    v_key text;
begin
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
-- A process task's parent and a competitor's task may be a task of any kind (process, endorse,
-- sign or prepare task, each of its own table): they name it by its number alone.
alter table prj_endorse_task drop constraint if exists "FK_prj_endorse_task_process_task_isn_parent_task";
alter table prj_sign_task drop constraint if exists "FK_prj_sign_task_process_task_isn_parent_task";
alter table prj_prep_task drop constraint if exists "FK_prj_prep_task_process_task_isn_parent_task";
alter table process_task_competitor drop constraint if exists "FK_process_task_competitor_prj_endorse_task_isn_process_task";
alter table process_task_competitor drop constraint if exists "FK_process_task_competitor_prj_sign_task_isn_process_task";
alter table process_task_competitor drop constraint if exists "FK_process_task_competitor_prj_prep_task_isn_process_task";
alter table process_task_competitor drop constraint if exists "FK_process_task_competitor_department_isn_exec";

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
