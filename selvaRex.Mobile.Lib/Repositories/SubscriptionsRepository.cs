/*
 * Persists a Subscription object graph into flat SQLite tables and rebuilds it on read, tagging
 * every child row with the subscription Id so it can be found, replaced or deleted by that key.
 * AddSubscriptionAsync maps the graph into DTO lists and inserts them. GetSubscriptionAsync reads
 * the same tables back and regroups the rows by StudentId, TeacherId and UserId.
 * Update(Subscription) deletes everything for the id, re-adds it, and re-inserts a snapshot of the
 * old rows if re-adding fails, while the other Update overloads and UpdateFeatures replace one
 * slice of those rows. All members share the one injected connection and the StatusMessage
 * property, which several methods set on failure and callers read after a false or null result.
 */
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Services;
using Humanizer;
using Nexsoft.Mobile.Framework.Extensions;
using SQLite;

namespace selvaRex.Mobile.Lib.Repositories;

/// <summary>
/// None of the methods opens a transaction around its whole sequence of writes, so an exception
/// partway through leaves the rows written before it in place; the Update overloads and
/// DeleteSubscriptionAsync remove first and insert or remove again afterwards, which a maintainer
/// must keep in mind when reordering steps.
/// </summary>
public class SubscriptionsRepository
{
    /// <summary>
    /// The single connection used by every query and write in the class; it is never replaced after
    /// construction.
    /// </summary>
    readonly SQLiteAsyncConnection conn;

    /// <summary>
    /// Stores the connection as given and creates no tables, so every table the queries name must
    /// already exist, except in DeleteSubscriptionAsync, which checks each table before deleting
    /// from it.
    /// </summary>
    public SubscriptionsRepository(SQLiteAsyncConnection database)
    {
        conn = database;
    }

    /// <summary>
    /// Written by AddSubscriptionAsync on success and on failure, and by the delete and read
    /// methods when they catch an exception; the Guid-based Update overloads never set it, and
    /// successful reads do not clear it, so it can still hold a message from an earlier call.
    /// </summary>
    public string StatusMessage { get; private set; }

    /// <summary>
    /// Builds every row in memory first, then writes the subscription row, the child tables, and
    /// finally upserts message receivers and document request types; returns false on a null
    /// argument or on any exception, after setting StatusMessage in the exception case.
    /// </summary>
    public async Task<bool> AddSubscriptionAsync(Subscription sub)
    {
        try
        {
            // A null subscription returns false without touching the database or StatusMessage.
            if (sub == null) return false;

            // students and subExtraData stay null until a deferred Select is assigned, while the
            // others are lists appended to across loops; the insert section below checks each with
            // ?.Any() == true so both null and empty skip the insert.
            IEnumerable<StudentDto> students = null;
            var teachers = new List<TeacherDto>();
            IEnumerable<SubscriptionExtraDataDto> subExtraData = null;
            var childExtraData = new List<ChildExtraDataDto>();
            var teacherExtraData = new List<TeacherExtraDataDto>();
            var matieres = new List<TeacherMatiereDto>();
            var features = new List<FeatureDto>();

            // The header row for the subscription; it is inserted before any child row, and its
            // insert count is what the success message reports.
            var sd = new SubscriptionDto(sub);

            // Parent profile: children become Student rows, and features are split by UserId,
            // child features carrying the child's Id and the parent's own features carrying
            // sub.Id; for a parent S with child C1, a C1 feature gets UserId C1 and a parent
            // feature gets UserId S, which is how reads and Update(Guid?, children) tell them
            // apart.
            if (sub.Profile == Profile.Parent)
            {
                // A Parent profile with a null Parent skips this block but then reaches the
                // ExtraData check below, which dereferences sub.Parent directly; the resulting
                // exception is caught and the method returns false.
                if(sub.Parent?.Children != null && sub.Parent.Children.Any())
                {
                    // The list is walked twice, once by the students query and once by the ForEach
                    // below.
                    var children = sub.Parent.Children.ToList();

                    // students is a deferred query, so Guid.NewGuid runs again on each
                    // enumeration; the Any() check later builds and discards one DTO, and the Ids
                    // stored are those generated during the InsertAllAsync pass. StudentId keeps
                    // the child's own Id, which is the key that teachers, matieres, child extra
                    // data and features point back to; a null Niveau leaves both Niveau columns
                    // null.
                    students = children.Select(c => new StudentDto
                    {
                        Id = Guid.NewGuid(),
                        StudentId = c.Id,
                        SubscriptionId = sub.Id,
                        FirstName = c.FirstName,
                        LastName = c.LastName,
                        ArabicFirstName = c.ArabicFirstName,
                        ArabicLastName = c.ArabicLastName,
                        BirthDate = c.BirthDate,
                        Photo = c.Photo,
                        Matricule = c.Matricule,
                        MassarCode = c.MassarCode,
                        Classe = c.Classe,
                        NiveauCode = c.Niveau?.Code,
                        Niveau = c.Niveau?.Label,
                    });

                    // Collects the per-child rows; every row built here carries both sub.Id and
                    // the child's Id, so a teacher who appears under two children yields one
                    // Teacher row per child, each with the teacher's own Id.
                    children.ForEach(c =>
                    {
                        if (c.Teachers != null && c.Teachers.Any())
                        {
                            teachers.AddRange(c.Teachers.Select(t => new TeacherDto
                            {
                                Id = t.Id,
                                StudentId = c.Id,
                                SubscriptionId = sub.Id,
                                FirstName = t.FirstName,
                                LastName = t.LastName,
                                ArabicFirstName = t.ArabicFirstName,
                                ArabicLastName = t.ArabicLastName,
                                Photo = t.Photo
                            }));

                            // Extra data and matieres are gathered per teacher; a matiere row
                            // stores TeacherId and StudentId together so GetSubscriptionAsync can
                            // give each child only the subjects of that teacher for that child.
                            c.Teachers.ToList().ForEach(t =>
                            {
                                if (t.ExtraData != null && t.ExtraData.Any())
                                {
                                    teacherExtraData.AddRange(t.ExtraData.Select(e => new TeacherExtraDataDto(sub.Id, t.Id, e)));
                                }

                                if (t.Matieres != null && t.Matieres.Any())
                                {
                                    matieres.AddRange(t.Matieres.Select(m => new TeacherMatiereDto
                                    {
                                        Id = Guid.NewGuid(),
                                        TeacherId = t.Id,
                                        StudentId = c.Id,
                                        SubscriptionId = sub.Id,
                                        Code = m.Code,
                                        Label = m.Label
                                    }));
                                }
                            });
                        }

                        // Child extra data is keyed by the child's Id, which GetSubscriptionAsync
                        // matches against StudentId when rebuilding each child.
                        if (c.ExtraData != null && c.ExtraData.Any())
                        {
                            childExtraData.AddRange(c.ExtraData.Select(e => new ChildExtraDataDto(sub.Id, c.Id, e)));
                        }

                        // Each child feature gets a new row Id and copies the four language
                        // variants of title and description through the French, Arabic, English
                        // and Spanish properties.
                        c.Features.ToList().ForEach(f =>
                        {
                            features.Add(new FeatureDto
                            {
                                Id = Guid.NewGuid(),
                                UserId = c.Id,
                                SubscriptionId = sub.Id,
                                Code = f.Code,
                                TitleFr = f.Title.French,
                                DescriptionFr = f.Description.French,
                                TitleAr = f.Title.Arabic,
                                DescriptionAr = f.Description.Arabic,
                                TitleEn = f.Title.English,
                                DescriptionEn = f.Description.English,
                                TitleEs = f.Title.Spanish,
                                DescriptionEs = f.Description.Spanish,
                                Order = f.Order
                            });
                        });
                    });
                }

                // Parent-level extra data goes to SubscriptionExtraData, keyed only by the
                // subscription; it is a deferred Select, like students.
                if (sub.Parent.ExtraData != null && sub.Parent.ExtraData.Any())
                {
                    subExtraData = sub.Parent.ExtraData.Select(e => new SubscriptionExtraDataDto(sub.Id, e));
                }

                // The parent's own features use sub.Id as UserId, so they survive Update(Guid?,
                // children), which removes only Feature rows whose UserId differs from the
                // subscription id.
                if (sub.Parent.Features != null && sub.Parent.Features.Any())
                {
                    sub.Parent.Features.ToList().ForEach(f =>
                    {
                        features.Add(new FeatureDto
                        {
                            Id = Guid.NewGuid(),
                            UserId = sub.Id,
                            SubscriptionId = sub.Id,
                            Code = f.Code,
                            TitleFr = f.Title.French,
                            DescriptionFr = f.Description.French,
                            TitleAr = f.Title.Arabic,
                            DescriptionAr = f.Description.Arabic,
                            TitleEn = f.Title.English,
                            DescriptionEn = f.Description.English,
                            TitleEs = f.Title.Spanish,
                            DescriptionEs = f.Description.Spanish,
                            Order = f.Order
                        });
                    });
                }
            }
            else if (sub.Student != null)
            {
                // Student profile, reached only when Profile is not Parent and Student is set;
                // otherwise only the subscription row, message receivers and document types are
                // written. The single Student row keeps the student's Id in StudentId while its
                // row Id is new.
                var stud = sub.Student;
                students = new List<StudentDto>
                {
                    new StudentDto
                    {
                        Id = Guid.NewGuid(),
                        StudentId = stud.Id,
                        FirstName = stud.FirstName,
                        LastName = stud.LastName,
                        ArabicFirstName = stud.ArabicFirstName,
                        ArabicLastName = stud.ArabicLastName,
                        SubscriptionId = sub.Id,
                        BirthDate = stud.BirthDate,
                        Classe = stud.Classe,
                        MassarCode = stud.MassarCode,
                        Matricule = stud.Matricule,
                        Niveau = stud.Niveau?.Label,
                        NiveauCode = stud.Niveau?.Code,
                        Photo = stud.Photo,
                    }
                };

                // Teacher rows are keyed by the student's Id, the same shape the parent branch
                // uses per child.
                if (stud.Teachers != null && stud.Teachers.Any() && stud.Teachers != null && stud.Teachers.Any())
                {
                    teachers.AddRange(stud.Teachers.Select(t => new TeacherDto
                    {
                        Id = t.Id,
                        StudentId = stud.Id,
                        SubscriptionId = sub.Id,
                        FirstName = t.FirstName,
                        LastName = t.LastName,
                        ArabicFirstName = t.ArabicFirstName,
                        ArabicLastName = t.ArabicLastName,
                        Photo = t.Photo
                    }));

                    stud.Teachers.ToList().ForEach(t =>
                    {
                        if (t.ExtraData != null && t.ExtraData.Any())
                        {
                            teacherExtraData.AddRange(t.ExtraData.Select(e => new TeacherExtraDataDto(sub.Id, t.Id, e)));
                        }

                        if (t.Matieres != null && t.Matieres.Any())
                        {
                            matieres.AddRange(t.Matieres.Select(m => new TeacherMatiereDto
                            {
                                Id = Guid.NewGuid(),
                                TeacherId = t.Id,
                                StudentId = stud.Id,
                                SubscriptionId = sub.Id,
                                Code = m.Code,
                                Label = m.Label
                            } ));
                        }
                    });
                }

                // A student's extra data is stored as subscription extra data rather than child
                // extra data, and GetSubscriptionAsync hands SubscriptionExtraData to the
                // StudentUser it builds, so both sides agree.
                if (stud.ExtraData != null && stud.ExtraData.Any())
                {
                    subExtraData = stud.ExtraData.Select(e => new SubscriptionExtraDataDto(sub.Id, e));
                }
                
                if (stud.Features != null && stud.Features.Any())
                {
                    // Student features use sub.Id as UserId, not the student's Id, matching the
                    // f.UserId == id filter in GetSubscriptionAsync's student branch; titles here
                    // are read through the LangEnum indexer, which yields the same four language
                    // columns as the property form used elsewhere.
                    stud.Features.ToList().ForEach(f =>
                    {
                        features.Add(new FeatureDto
                        {
                            Id = Guid.NewGuid(),
                            UserId = sub.Id,
                            SubscriptionId = sub.Id,
                            Code = f.Code,
                            TitleFr = f.Title[LangEnum.French],
                            DescriptionFr = f.Description[LangEnum.French],
                            TitleAr = f.Title[LangEnum.Arabic],
                            DescriptionAr = f.Description[LangEnum.Arabic],
                            TitleEn = f.Title[LangEnum.English],
                            DescriptionEn = f.Description[LangEnum.English],
                            TitleEs = f.Title[LangEnum.Spanish],
                            DescriptionEs = f.Description[LangEnum.Spanish],
                            Order = f.Order
                        });
                    });
                }
            }

            // Written first so the header exists before its child rows; the returned count is used
            // only in the success message.
            var result = await conn.InsertAsync(sd);

            // Each non-empty batch is inserted with runInTransaction set, so one batch is
            // all-or-nothing, but a failure in a later batch leaves the earlier batches and the
            // header row stored.
            if (students?.Any() == true)
            {
                await conn.InsertAllAsync(students, true);
            }

            if (teachers?.Any() == true)
            {
                await conn.InsertAllAsync(teachers, true);
            }

            if (subExtraData?.Any() == true)
            {
                await conn.InsertAllAsync(subExtraData, true);
            }

            if (childExtraData?.Any() == true)
            {
                await conn.InsertAllAsync(childExtraData, true);
            }

            if (teacherExtraData?.Any() == true)
            {
                await conn.InsertAllAsync(teacherExtraData, true);
            }

            if (matieres?.Any() == true)
            {
                await conn.InsertAllAsync(matieres, true);
            }

            if (features?.Any() == true)
            {
                await conn.InsertAllAsync(features, true);
            }

            // message receivers
            if (sub.MessageReceivers != null && sub.MessageReceivers.Any())
            {
                // Receivers are upserted by the triple SubscriptionId, Type and Value; when a
                // matching row exists, its Id is reused so UpdateAsync rewrites that same row
                // instead of adding a duplicate.
                foreach(var mu in sub.MessageReceivers)
                {
                    var muExists = await conn.ExecuteScalarAsync<Guid?>("SELECT Id FROM Message_User WHERE SubscriptionId = ? And Type = ? And Value = ?", sub.Id, mu.Type, mu.Value);
                    if (!muExists.HasValue)
                    {
                        // Insert
                        var m = new MessageUserDto(sub.Id, mu);
                        await conn.InsertAsync(m);
                    }
                    else
                    {
                        // Update
                        var m = new MessageUserDto(muExists.Value, sub.Id, mu);
                        await conn.UpdateAsync(m);
                    }
                }
            }

            // document request types
            if (sub.MessageDocumentRequestTypes != null && sub.MessageDocumentRequestTypes.Any())
            {
                foreach(var dt in sub.MessageDocumentRequestTypes)
                {
                    // Document request types are looked up by Code alone, not per subscription, so
                    // they are shared by all subscriptions; neither Update(Subscription) nor
                    // DeleteSubscriptionAsync removes them.
                    var dtExists = await conn.ExecuteScalarAsync<int?>("SELECT Code FROM Document_Request_Type WHERE Code = ?", dt.Code);
                    var dr = new DocumentRequestTypeDto(dt);
                    if (!dtExists.HasValue)
                    {
                        // Insert Doc type
                        await conn.InsertAsync(dr);
                    }
                    else
                    {
                        // Update Doc Type
                        await conn.UpdateAsync(dr);
                    }
                }
            }
            
            // Reports the header insert count and the subscription id; the receiver and document
            // type writes are not counted.
            StatusMessage = string.Format("{0} record(s) added [Id: {1})", result, sub.Id);
        }
        catch (Exception ex)
        {
            // sub is known to be non-null here, since the null case returned before any code that
            // could throw.
            StatusMessage = string.Format("Failed to add subscription {0}. Error: {1}", sub.Id, ex.Message);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Replaces all core rows of a subscription: snapshot the current rows, delete them, re-add
    /// from the new object, and on failure delete whatever the failed add wrote and re-insert the
    /// snapshot. A null argument returns true with no change.
    /// </summary>
    public async Task<bool> Update(Subscription sub)
    {
        try
        {
            if (sub == null) return true;

            // keep the current records so they can be put back if re-adding fails
            var oldSub = await conn.FindAsync<SubscriptionDto>(sub.Id);
            var oldStudents = await GetStudentsAsync(sub.Id);
            var oldTeachers = await GetTeachersAsync(sub.Id);
            var oldSubExtraData = await GetSubscriptionExtraDataAsync(sub.Id);
            var oldChildExtraData = await GetChildExtraDataAsync(sub.Id);
            var oldTeacherExtraData = await GetTeacherExtraDataAsync(sub.Id);
            var oldMatieres = await GetMatieresAsync(sub.Id);
            var oldFeatures = await GetFeaturesAsync(sub.Id);

            // Used twice, before the re-add and again before the restore, so rows a failed add
            // managed to write are cleared before the old ones go back. It leaves Message_User and
            // Document_Request_Type alone, since AddSubscriptionAsync upserts those.
            async Task DeleteRecords()
            {
                // delete the subscription record
                _ = await conn.DeleteAsync<SubscriptionDto>(sub.Id);

                // delete students of the subscription
                _ = await conn.ExecuteAsync("DELETE FROM Student WHERE SubscriptionId = ?", sub.Id);

                // delete teachers of the subscription
                _ = await conn.ExecuteAsync("DELETE FROM Teacher WHERE SubscriptionId = ?", sub.Id);

                // delete subscription extra data of the subscription
                _ = await conn.ExecuteAsync("DELETE FROM SubscriptionExtraData WHERE SubscriptionId = ?", sub.Id);

                // delete child extra data of the subscription
                _ = await conn.ExecuteAsync("DELETE FROM ChildExtraData WHERE SubscriptionId = ?", sub.Id);

                // delete teacher extra data of the subscription
                _ = await conn.ExecuteAsync("DELETE FROM TeacherExtraData WHERE SubscriptionId = ?", sub.Id);

                // delete matieres of the subscription
                _ = await conn.ExecuteAsync("DELETE FROM TeacherMatiere WHERE SubscriptionId = ?", sub.Id);

                // delete features of the subscription
                _ = await conn.ExecuteAsync("DELETE FROM Feature WHERE SubscriptionId = ?", sub.Id);
            }

            // From here until the add succeeds, the subscription has no core rows stored.
            await DeleteRecords();

            // add all records
            if (await AddSubscriptionAsync(sub)) return true;

            // put the previous records back
            var addMessage = StatusMessage;
            await DeleteRecords();
            if (oldSub != null)
            {
                await conn.InsertAsync(oldSub);
            }
            // Restored rows keep their original Ids, including the StudentDto and feature Ids
            // generated by the earlier add, because they are the exact objects read before the
            // delete.
            await conn.InsertAllAsync(oldStudents, true);
            await conn.InsertAllAsync(oldTeachers, true);
            await conn.InsertAllAsync(oldSubExtraData, true);
            await conn.InsertAllAsync(oldChildExtraData, true);
            await conn.InsertAllAsync(oldTeacherExtraData, true);
            await conn.InsertAllAsync(oldMatieres, true);
            await conn.InsertAllAsync(oldFeatures, true);
            StatusMessage = addMessage;
            return false;
        }
        catch (Exception ex)
        {
            // Reached when the snapshot, the delete or the restore throws; if it happens during
            // the restore, only part of the old rows may be back.
            StatusMessage = string.Format("Failed to update subscription {0}. Error: {1}", sub.Id, ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Replaces the Teacher, TeacherExtraData and TeacherMatiere rows of one subscription from a
    /// map whose key is the student Id and whose value is that student's teachers. A missing id or
    /// null map returns true without changes, and an exception returns false without setting
    /// StatusMessage.
    /// </summary>
    public async Task<bool> Update( Guid? sub, Dictionary<Guid,IEnumerable<Teacher>> teachers)
    {
        try
        {
            if (!sub.HasValue || teachers == null) return true;

            // delete teachers of the subscription
            _ = await conn.ExecuteAsync("DELETE FROM Teacher WHERE SubscriptionId = ?", sub);

            // delete teacher extra data of the subscription
            _ = await conn.ExecuteAsync("DELETE FROM TeacherExtraData WHERE SubscriptionId = ?", sub);

            // delete matieres of the subscription
            _ = await conn.ExecuteAsync("DELETE FROM TeacherMatiere WHERE SubscriptionId = ?", sub);

            var newteachers = new List<TeacherDto>();
            var teacherExtraData = new List<TeacherExtraDataDto>();
            var matieres = new List<TeacherMatiereDto>();

            // re-create the records
            foreach (KeyValuePair<Guid, IEnumerable<Teacher>> entry in teachers)
            {
                // Teachers
                if(entry.Value != null)
                {
                    newteachers.AddRange(entry.Value.Select(t => new TeacherDto
                    {
                        Id = t.Id,
                        StudentId = entry.Key,
                        SubscriptionId = sub.Value,
                        FirstName = t.FirstName,
                        LastName = t.LastName,
                        ArabicFirstName = t.ArabicFirstName,
                        ArabicLastName = t.ArabicLastName,
                        Photo = t.Photo
                    }));

                    // Extra data is keyed by subscription and teacher, matieres by subscription,
                    // teacher and student, the same keys AddSubscriptionAsync writes and
                    // GetSubscriptionAsync reads.
                    entry.Value.ToList().ForEach(t =>
                    {
                        if (t.ExtraData != null && t.ExtraData.Any())
                        {
                            teacherExtraData.AddRange(t.ExtraData.Select(e => new TeacherExtraDataDto(sub.Value, t.Id, e)));
                        }

                        if (t.Matieres != null && t.Matieres.Any())
                        {
                            matieres.AddRange(t.Matieres.Select(m => new TeacherMatiereDto
                            {
                                Id = Guid.NewGuid(),
                                TeacherId = t.Id,
                                StudentId = entry.Key,
                                SubscriptionId = sub.Value,
                                Code = m.Code,
                                Label = m.Label
                            }));
                        }
                    });
                }
            }

            if (newteachers?.Any() == true)
            {
                await conn.InsertAllAsync(newteachers, true);
            }

            if (teacherExtraData?.Any() == true)
            {
                await conn.InsertAllAsync(teacherExtraData, true);
            }

            if (matieres?.Any() == true)
            {
                await conn.InsertAllAsync(matieres, true);
            }

            return true;
        }
        catch (Exception ex)
        {
            return false;
        }
    }

    /// <summary>
    /// Replaces the child side of a parent subscription: Student, ChildExtraData, Teacher,
    /// TeacherExtraData, TeacherMatiere and the children's Feature rows are deleted, then rebuilt
    /// from the given children. A missing id or null list returns true, and an exception returns
    /// false without setting StatusMessage.
    /// </summary>
    public async Task<bool> Update(Guid? sub, IEnumerable<StudentUser> children)
    {
        try
        {
            if (!sub.HasValue || children == null) return true;

            // delete child profiles
            _ = await conn.ExecuteAsync("DELETE FROM Student WHERE SubscriptionId = ?", sub);

            // delete child extra data
            _ = await conn.ExecuteAsync("DELETE FROM ChildExtraData WHERE SubscriptionId = ?", sub);

            // delete teachers of the subscription
            _ = await conn.ExecuteAsync("DELETE FROM Teacher WHERE SubscriptionId = ?", sub);

            // delete teacher extra data of the subscription
            _ = await conn.ExecuteAsync("DELETE FROM TeacherExtraData WHERE SubscriptionId = ?", sub);

            // delete matieres of the subscription
            _ = await conn.ExecuteAsync("DELETE FROM TeacherMatiere WHERE SubscriptionId = ?", sub);

            // delete features of the children
            _ = await conn.ExecuteAsync("DELETE FROM Feature WHERE SubscriptionId = ? and UserId != ?", sub, sub);

            var teachers = new List<TeacherDto>();
            var teacherExtraData = new List<TeacherExtraDataDto>();
            var matieres = new List<TeacherMatiereDto>();
            var features = new List<FeatureDto>();
            var childExtraData = new List<ChildExtraDataDto>();

            // A deferred query, so each enumeration creates fresh row Ids; the Ids stored are
            // those created while InsertAllAsync walks it.
            var students = children.Select(c => new StudentDto
            {
                Id = Guid.NewGuid(),
                StudentId = c.Id,
                SubscriptionId = sub.Value,
                FirstName = c.FirstName,
                LastName = c.LastName,
                ArabicFirstName = c.ArabicFirstName,
                ArabicLastName = c.ArabicLastName,
                BirthDate = c.BirthDate,
                Photo = c.Photo,
                Matricule = c.Matricule,
                MassarCode = c.MassarCode,
                Classe = c.Classe,
                NiveauCode = c.Niveau?.Code,
                Niveau = c.Niveau?.Label,
            });

            // Builds the same teacher, extra data, matiere and feature rows that
            // AddSubscriptionAsync builds for a parent's children, with sub.Value as the
            // subscription key.
            children.ForEach(c =>
            {
                if (c.Teachers != null && c.Teachers.Any())
                {
                    teachers.AddRange(c.Teachers.Select(t => new TeacherDto
                    {
                        Id = t.Id,
                        StudentId = c.Id,
                        SubscriptionId = sub.Value,
                        FirstName = t.FirstName,
                        LastName = t.LastName,
                        ArabicFirstName = t.ArabicFirstName,
                        ArabicLastName = t.ArabicLastName,
                        Photo = t.Photo
                    }));

                    c.Teachers.ToList().ForEach(t =>
                    {
                        if(t.ExtraData != null && t.ExtraData.Any())
                        {
                            teacherExtraData.AddRange(t.ExtraData.Select(e => new TeacherExtraDataDto(sub.Value, t.Id, e)));
                        }

                        if (t.Matieres != null && t.Matieres.Any())
                        {
                            matieres.AddRange(t.Matieres.Select(m => new TeacherMatiereDto
                            {
                                Id = Guid.NewGuid(),
                                TeacherId = t.Id,
                                StudentId = c.Id,
                                SubscriptionId = sub.Value,
                                Code = m.Code,
                                Label = m.Label
                            }));
                        }
                    });
                }

                if (c.ExtraData != null && c.ExtraData.Any())
                {
                    childExtraData.AddRange(c.ExtraData.Select(e => new ChildExtraDataDto(sub.Value, c.Id, e)));
                }

                // Child features take the child's Id as UserId, which keeps them apart from the
                // subscription-level features that the delete above left in place.
                c.Features.ToList().ForEach(f =>
                {
                    features.Add(new FeatureDto
                    {
                        Id = Guid.NewGuid(),
                        UserId = c.Id,
                        SubscriptionId = sub.Value,
                        Code = f.Code,
                        TitleFr = f.Title.French,
                        DescriptionFr = f.Description.French,
                        TitleAr = f.Title.Arabic,
                        DescriptionAr = f.Description.Arabic,
                        TitleEn = f.Title.English,
                        DescriptionEn = f.Description.English,
                        TitleEs = f.Title.Spanish,
                        DescriptionEs = f.Description.Spanish,
                        Order = f.Order
                    });
                });
            });

            // re-create the records
            if (students?.Any() == true)
            {
                await conn.InsertAllAsync(students, true);
            }

            if (teachers?.Any() == true)
            {
                await conn.InsertAllAsync(teachers, true);
            }

            if (childExtraData?.Any() == true)
            {
                await conn.InsertAllAsync(childExtraData, true);
            }

            if (teacherExtraData?.Any() == true)
            {
                await conn.InsertAllAsync(teacherExtraData, true);
            }

            if (matieres?.Any() == true)
            {
                await conn.InsertAllAsync(matieres, true);
            }

            if (features?.Any() == true)
            {
                await conn.InsertAllAsync(features, true);
            }

            return true;
        }
        catch (Exception ex)
        {
            return false;
        }
    }

    /// <summary>
    /// Rewrites the name and photo columns of the subscription row from the parent.
    /// SubscriptionExtraData is replaced only when the new ExtraData is non-empty, so a null or
    /// empty set leaves the stored rows untouched. Returns true on a missing argument, false on an
    /// exception without setting StatusMessage.
    /// </summary>
    public async Task<bool> Update(Guid? sub, ParentUserBase parent)
    {
        try
        {
            if (!sub.HasValue || parent == null) return true;

            await conn.ExecuteAsync(@"UPDATE Subscription
                                        SET FirstName = ?, LastName = ?, ArabicFirstName = ?, ArabicLastName = ?, Photo = ?
                                        WHERE Id = ?",
                                        parent.FirstName, parent.LastName, parent.ArabicFirstName, parent.ArabicLastName, parent.Photo,
                                        sub
                                   );

            // delete subscription extra data
            if (parent.ExtraData != null && parent.ExtraData.Any())
            {
                // The delete sits inside the non-empty check, so stored extra data is never
                // cleared without new rows to replace it.
                await conn.ExecuteAsync("DELETE FROM SubscriptionExtraData WHERE SubscriptionId = ?", sub.Value);

                // re-create the records
                IEnumerable<SubscriptionExtraDataDto> extra = parent.ExtraData.Select(e => new SubscriptionExtraDataDto(sub.Value, e));
                // extra is a non-null Select result, so this check only tests emptiness, which the
                // enclosing if has already established.
                if (extra != null && extra.Any())
                {
                    await conn.InsertAllAsync(extra, true);
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            return false;
        }
    }

    /// <summary>
    /// Same as the parent overload, plus an UPDATE of every Student row for the subscription, which
    /// for a student profile is the one row AddSubscriptionAsync wrote; a null Niveau writes null
    /// to both Niveau columns, and a student Id change is written into StudentId.
    /// </summary>
    public async Task<bool> Update(Guid? sub, StudentUserBase student)
    {
        try
        {
            if (!sub.HasValue || student == null) return true;

            await conn.ExecuteAsync(@"UPDATE Subscription
                                        SET FirstName = ?, LastName = ?, ArabicFirstName = ?, ArabicLastName = ?, Photo = ?
                                        WHERE Id = ?",
                                        student.FirstName, student.LastName, student.ArabicFirstName, student.ArabicLastName, student.Photo,
                                        sub
                                   );

            await conn.ExecuteAsync(@"UPDATE Student
                                        SET StudentId = ?, FirstName = ?, LastName = ?, ArabicFirstName = ?, ArabicLastName = ?, BirthDate = ?, Classe = ?, MassarCode = ?, Matricule = ?, Niveau = ?, NiveauCode = ?, Photo = ?
                                        WHERE SubscriptionId = ?",
                                        student.Id, student.FirstName, student.LastName, student.ArabicFirstName, student.ArabicLastName, student.BirthDate,
                                        student.Classe, student.MassarCode, student.Matricule, student.Niveau?.Label, student.Niveau?.Code, student.Photo,
                                        sub
                                   );

            // delete subscription extra data
            if (student.ExtraData != null && student.ExtraData.Any())
            {
                await conn.ExecuteAsync("DELETE FROM SubscriptionExtraData WHERE SubscriptionId = ?", sub.Value);

                // re-create the records
                IEnumerable<SubscriptionExtraDataDto> extra = student.ExtraData.Select(e => new SubscriptionExtraDataDto(sub.Value, e));
                if (extra != null && extra.Any())
                {
                    await conn.InsertAllAsync(extra, true);
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            return false;
        }
    }

    /// <summary>
    /// EXISTS yields 0 or 1 and is multiplied by the feature count, so the result is positive only
    /// when the subscription row exists and has at least one Feature row; a row with zero features
    /// gives 1 × 0 = 0 and returns false. Exceptions are not caught here.
    /// </summary>
    public async Task<bool> SubscriptionsExistsAsync(Guid id)
    {
        string cmd = @"SELECT Exists(Select Id From Subscription Where Id= ? ) * (Select count(*) From Feature Where SubscriptionId= ? )";
        return await conn.ExecuteScalarAsync<int>(cmd, id, id) > 0;
    }

    /// <summary>
    /// Looks the name up in sqlite_master; the = comparison is case-sensitive under SQLite's
    /// default collation, so the name must match the stored table name exactly.
    /// </summary>
    public async Task<bool> TableExists(string tablename)
    {
        return await conn.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name= ?", tablename) > 0;
    }

    /// <summary>
    /// Removes a subscription from every listed table that exists, each delete in its own try so
    /// that a failing table only breaks into an attached debugger and the sweep continues. Only the
    /// final subscription delete and the storage call can reach the outer catch, which sets
    /// StatusMessage and returns false.
    /// </summary>
    public async Task<bool> DeleteSubscriptionAsync(Guid id)
    {
        try
        {
            try
            {
                if(await TableExists("Student"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Student WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("Teacher"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Teacher WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("SubscriptionExtraData"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM SubscriptionExtraData WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("ChildExtraData"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM ChildExtraData WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("TeacherExtraData"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM TeacherExtraData WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("TeacherMatiere"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM TeacherMatiere WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("Feature"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Feature WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("Absence"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Absence WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("Circulars"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Circulars WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("EDT"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM EDT WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                // Event_Lang is cleared before Event because its rows are found through the Event
                // ids of this subscription; deleting Event first would leave that subquery empty
                // and the language rows behind.
                if (await TableExists("Event_Lang"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Event_Lang WHERE EventId IN (SELECT Id FROM Event WHERE SubscriptionId = ?)", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("Event"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Event WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("Message_Inbox"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Message_Inbox WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("Message_Inbox_Attachment"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Message_Inbox_Attachment WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("Message_Outbox"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Message_Outbox WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("Message_Outbox_Attachment"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Message_Outbox_Attachment WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("Message_Reregistration"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Message_Reregistration WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("Message_Appointment"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Message_Appointment WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("Message_DocumentRequest"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Message_DocumentRequest WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("Student_Reregistration"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Student_Reregistration WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("Message_User"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Message_User WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("News_Sub"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM News_Sub WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("Note"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Note WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("Notice"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Notice WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("Retard"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Retard WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            // The document rows are found through Schoolbag ids, so they must go before the
            // Schoolbag rows, the same ordering rule as Event_Lang and Event.
            try
            {
                if (await TableExists("Schoolbag_Document"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Schoolbag_Document WHERE SchoolbagId IN (SELECT Id FROM Schoolbag WHERE SubscriptionId = ?)", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("Schoolbag"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Schoolbag WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            // Both Textbook_Document and Textbook_Document_Schoolbag select through Textbook ids,
            // so they run before the Textbook rows are removed.
            try
            {
                if (await TableExists("Textbook_Document"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Textbook_Document WHERE TextbookId IN (SELECT Id FROM Textbook WHERE SubscriptionId = ?)", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("Textbook_Document_Schoolbag"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Textbook_Document_Schoolbag WHERE TextbookId IN (SELECT Id FROM Textbook WHERE SubscriptionId = ?)", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("Textbook"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Textbook WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("Transcript"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Transcript WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("Payment_summary"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Payment_summary WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("Payment_periode"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Payment_periode WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("Payment_history"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Payment_history WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            try
            {
                if (await TableExists("Links"))
                {
                    _ = await conn.ExecuteAsync("DELETE FROM Links WHERE SubscriptionId = ?", id);
                }
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
            // The header row goes last, after all dependent rows, and without a TableExists guard,
            // so a failure here is reported through the outer catch.
            _ = await conn.ExecuteAsync("DELETE FROM Subscription WHERE Id = ?", id);
            // Runs after all rows are deleted; if it throws, the method returns false even though
            // the database rows are already gone.
            await StorageService.DeleteSubscriptionRootFolder(id);
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format("Failed to delete subscription {0}. Error: {1}", id, ex.Message);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Each helper returns all rows of one table for a subscription, used both for the rollback
    /// snapshot in Update(Subscription) and for rebuilding in GetSubscriptionAsync; no match gives
    /// an empty result.
    /// </summary>
    async Task<IEnumerable<StudentDto>> GetStudentsAsync(Guid SubscriptionId)
    {
        return await conn.QueryAsync<StudentDto>("SELECT * FROM Student WHERE SubscriptionId = ?", SubscriptionId);
    }
    async Task<IEnumerable<TeacherDto>> GetTeachersAsync(Guid SubscriptionId)
    {
        return await conn.QueryAsync<TeacherDto>("SELECT * FROM Teacher WHERE SubscriptionId = ?", SubscriptionId);
    }
    async Task<IEnumerable<SubscriptionExtraDataDto>> GetSubscriptionExtraDataAsync(Guid SubscriptionId)
    {
        return await conn.QueryAsync<SubscriptionExtraDataDto>("SELECT * FROM SubscriptionExtraData WHERE SubscriptionId = ?", SubscriptionId);
    }
    async Task<IEnumerable<ChildExtraDataDto>> GetChildExtraDataAsync(Guid SubscriptionId)
    {
        return await conn.QueryAsync<ChildExtraDataDto>("SELECT * FROM ChildExtraData WHERE SubscriptionId = ?", SubscriptionId);
    }
    async Task<IEnumerable<TeacherExtraDataDto>> GetTeacherExtraDataAsync(Guid SubscriptionId)
    {
        return await conn.QueryAsync<TeacherExtraDataDto>("SELECT * FROM TeacherExtraData WHERE SubscriptionId = ?", SubscriptionId);
    }
    async Task<IEnumerable<TeacherMatiereDto>> GetMatieresAsync(Guid SubscriptionId)
    {
        return await conn.QueryAsync<TeacherMatiereDto>("SELECT * FROM TeacherMatiere WHERE SubscriptionId = ?", SubscriptionId);
    }
    async Task<IEnumerable<FeatureDto>> GetFeaturesAsync(Guid SubscriptionId)
    {
        return await conn.QueryAsync<FeatureDto>("SELECT * FROM Feature WHERE SubscriptionId = ?", SubscriptionId);
    }

    /// <summary>
    /// Rebuilds a Subscription from its header row and the seven child tables; returns null when no
    /// header row exists, and also null, with StatusMessage set, when any step throws.
    /// </summary>
    public async Task<Subscription> GetSubscriptionAsync(Guid id)
    {
        try
        {
            Subscription result = null;
            SubscriptionDto sub = await conn.FindAsync<SubscriptionDto>(id);

            if (sub != null)
            {
                StudentUser student = null;
                ParentUser parent = null;

                IEnumerable<StudentDto> students = await GetStudentsAsync(id);
                IEnumerable<TeacherDto> teachers = await GetTeachersAsync(id);
                IEnumerable<SubscriptionExtraDataDto> subExtraData = await GetSubscriptionExtraDataAsync(id);
                IEnumerable<ChildExtraDataDto> childExtraData = await GetChildExtraDataAsync(id);
                IEnumerable<TeacherExtraDataDto> teacherExtraData = await GetTeacherExtraDataAsync(id);
                IEnumerable<TeacherMatiereDto> matieres = await GetMatieresAsync(id);
                IEnumerable<FeatureDto> features = await GetFeaturesAsync(id);

                // Parent profiles get a ParentUser with its children and a null student; other
                // profiles get a StudentUser and a null parent.
                if (sub.Profile == Profile.Parent)
                {
                    IEnumerable<StudentUser> children = null;
                    // With no Student rows, children stays null rather than empty; otherwise
                    // children are ordered by Matricule.
                    if (students.Any())
                    {
                        // Each child gets child extra data where ChildId equals its StudentId,
                        // teachers where StudentId matches, and features where UserId matches.
                        // Teacher extra data is filtered by TeacherId alone, so all extra rows
                        // stored for that teacher id are attached, whichever child they were saved
                        // under, while matieres are filtered by both teacher and student. These
                        // inner collections are deferred queries over the loaded lists.
                        children = students.Select(s => new StudentUser(
                                                            s.StudentId,
                                                            s.FirstName,
                                                            s.LastName,
                                                            s.ArabicFirstName,
                                                            s.ArabicLastName,
                                                            s.BirthDate,
                                                            s.Photo, childExtraData != null ? childExtraData.Where(e => e.ChildId == s.StudentId).Select(e => new ExtraData(e.Code, new(e.NameFr, e.NameAr, e.NameEn, e.NameSp), new(e.DescriptionFr, e.DescriptionAr, e.DescriptionEn, e.DescriptionSp), e.Value)) : null,
                                                            s.Matricule, s.MassarCode, s.Classe,
                                                            new(s.NiveauCode, s.Niveau),
                                                            teachers != null ? teachers.Where(t => t.StudentId == s.StudentId).Select(t => new Teacher(t.Id, t.FirstName, t.LastName, t.ArabicFirstName, t.ArabicLastName, t.Photo, teacherExtraData != null ? teacherExtraData.Where(e => e.TeacherId == t.Id).Select(e => new ExtraData(e.Code, new (e.NameFr, e.NameAr, e.NameEn, e.NameSp), new (e.DescriptionFr, e.DescriptionAr, e.DescriptionEn, e.DescriptionSp), e.Value)) : null, matieres != null ? matieres.Where(m => m.StudentId == s.StudentId && m.TeacherId == t.Id).Select(m => new Matiere(m.Code, m.Label)) : null)) : null,
                                                            features != null ? features.Where(f => f.UserId == s.StudentId).Select(f => new Feature(f.Code, f.Title, f.Description, f.Order)) : null)
                                                      ).OrderBy(s => s.Matricule);
                    }
                    // A parent's id is the subscription id itself, and its own features are the
                    // rows whose UserId equals that id, matching how AddSubscriptionAsync stored
                    // them.
                    Guid sid = id;
                    string spfn = sub.FirstName;
                    string splt = sub.LastName;
                    string span = sub.ArabicFirstName;
                    string spln = sub.ArabicLastName;
                    byte[] spp = sub.Photo;
                    IEnumerable<ExtraData> spe = subExtraData != null ? subExtraData.Select(e => new ExtraData(e.Code, new (e.NameFr, e.NameAr, e.NameEn, e.NameSp), new (e.DescriptionFr, e.DescriptionAr, e.DescriptionEn, e.DescriptionSp), e.Value)) : null;
                    IEnumerable<StudentUser> spchl = children;
                    IEnumerable<Feature> spf = features != null ? features.Where(f => f.UserId == id).Select(f => new Feature(f.Code, f.Title, f.Description, f.Order)) : null;

                    parent = new ParentUser(sid, spfn, splt, span, spln, spp, spe, spchl, spf);
                }
                else
                {
                    // First throws when a student subscription has no Student row; the catch then
                    // sets StatusMessage and the method returns null. Names and photo come from
                    // the header row, while birth date, matricule, Massar code, class and level
                    // come from the Student row.
                    StudentDto s = students.First();
                    Guid sid = s.StudentId;
                    string sfn = sub.FirstName;
                    string sln = sub.LastName;
                    string san = sub.ArabicFirstName;
                    string spln = sub.ArabicLastName;
                    DateTime? bd = s.BirthDate;
                    byte[] sp = sub.Photo;
                    IEnumerable<ExtraData> se = subExtraData != null ?  subExtraData.Select(e => new ExtraData(e.Code, new (e.NameFr, e.NameAr, e.NameEn, e.NameSp), new (e.DescriptionFr, e.DescriptionAr, e.DescriptionEn, e.DescriptionSp), e.Value)) : null;
                    long smat = s.Matricule;
                    string smass = s.MassarCode;
                    string sc = s.Classe;
                    Niveau sn = new (s.NiveauCode, s.Niveau);
                    IEnumerable<Teacher> ste = teachers != null ? teachers.Where(t => t.StudentId == s.StudentId).Select(t => new Teacher(t.Id, t.FirstName, t.LastName, t.ArabicFirstName, t.ArabicLastName, t.Photo, teacherExtraData != null ? teacherExtraData.Where(e => e.TeacherId == t.Id).Select(e => new ExtraData(e.Code, new (e.NameFr, e.NameAr, e.NameEn, e.NameSp), new (e.DescriptionFr, e.DescriptionAr, e.DescriptionEn, e.DescriptionSp), e.Value)) : null, matieres != null ? matieres.Where(m => m.StudentId == s.StudentId && m.TeacherId == t.Id).Select(m => new Matiere(m.Code, m.Label)) : null)) : null;
                    // Student features are matched on the subscription id, because
                    // AddSubscriptionAsync stored them with UserId set to sub.Id.
                    IEnumerable<Feature> sf = features != null ? features.Where(f => f.UserId == id).Select(f => new Feature(f.Code, f.Title, f.Description, f.Order)) : null;

                    student = new StudentUser(sid, sfn, sln, san, spln, bd, sp, se, smat, smass, sc, sn, ste, sf
                                              );
                }

                // Status, protection, password and language come straight from the header row;
                // exactly one of parent and student is non-null.
                result = new Subscription(id, sub.Profile, sub.Active, sub.Status, sub.Protected, sub.Password, sub.Language, parent, student);
            }
            return result;
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
        }
        return null;
    }

    public async Task<bool> ContainsSubscriptionsAsync()
    {
        try
        {
            // EXISTS returns 0 or 1, read as false or true; an exception also yields false, with
            // StatusMessage set.
            return await conn.ExecuteScalarAsync<bool>("SELECT Exists(Select Id From Subscription Limit 1)");
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
        }
        return false;
    }

    public async Task<bool> MoreThanSubscriptionAsync()
    {
        try
        {
            // True for two or more subscription rows; an exception gives false.
            return await conn.ExecuteScalarAsync<int>("Select COUNT(*) From Subscription") > 1;
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
        }
        return false;
    }

    /// <summary>
    /// Returns true whenever the statement runs, even if no row has that id, since the affected row
    /// count is not checked.
    /// </summary>
    public async Task<bool> UpdateLanguageAsync(Guid subId, string lang)
    {
        try
        {
            await conn.ExecuteAsync(@"UPDATE Subscription
                                        SET Language = ?
                                        WHERE Id = ?",
                                        lang,
                                        subId
                                );

            return true;
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
        }

        return false;
    }

    /// <summary>
    /// password defaults to null, so a call with only the flag also writes NULL into Password; for
    /// example UpdateProtectedAsync(id, false) clears both.
    /// </summary>
    public async Task<bool> UpdateProtectedAsync(Guid subId , bool @protected , string password = null)
    {
        try
        {
            await conn.ExecuteAsync(@"UPDATE Subscription
                                        SET Protected = ?, Password = ?
                                        WHERE Id = ?",
                                        @protected,
                                        password,
                                        subId
                                );

            return true;
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
        }

        return false;
    }

    /// <summary>
    /// Reads a light projection of every subscription; ProfileName is filled from Language.Parent
    /// for parent profiles and Language.Student for any other profile. Returns null on an
    /// exception.
    /// </summary>
    public async Task<IEnumerable<SubscriptionInfo>> GetSubscriptionsAsync()
    {
        try
        {
            var subs = await conn.QueryAsync<SubscriptionInfo>("SELECT Id, FirstName, LastName, ArabicFirstName, ArabicLastName, Profile, Photo, Protected, Password FROM Subscription");
            if(subs != null && subs.Any())
            {
                subs.ForEach(s =>
                {
                    s.ProfileName = s.Profile == Profile.Parent ? Language.Parent : Language.Student;
                });
            }
            return subs;
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
        }

        return null;
    }

    public async Task<Guid?> OneSubscriptionIdAsync()
    {
        try
        {
            // With no ORDER BY, SQLite does not fix which row comes first when several exist; an
            // empty table or an exception gives null.
            Guid? id = await conn.ExecuteScalarAsync<Guid?>("Select Id From Subscription Limit 1");
            return id;
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
        }
        return null;
    }

    /// <summary>
    /// Returns an empty array both for an empty table and after an exception.
    /// </summary>
    public async Task<Guid[]> GetAllIdsAsync()
    {
        try
        {
            List<Identifier<Guid>> ids = await conn.QueryAsync<Identifier<Guid>>("Select Id From Subscription");
            return ids?.Select(x => x.Id)?.ToArray() ?? [];
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
        }
        return [];
    }

    /// <summary>
    /// Builds one ? per subscription id and binds the Guids as strings, followed by the class value
    /// for the final ?. For three ids the clause is IN (?,?,?) with args [id1, id2, id3, value]. A
    /// null value turns the comparison into Classe = NULL, which matches no row, and a null or
    /// empty array returns an empty result without a query.
    /// </summary>
    internal async Task<IEnumerable<SubscriptionStudentIdentifier>> GetAllStudentIdsFromClasse(string? value, Guid[] subs)
    {
        try
        {
            if (subs == null || !subs.Any()) return Enumerable.Empty<SubscriptionStudentIdentifier>();
            var values = string.Join(",", subs.Select(x => "?"));
            var args = subs.Select(x => (object)x.ToString()).Append(value).ToArray();
            IEnumerable<SubscriptionStudentIdentifier> ids = await conn.QueryAsync<SubscriptionStudentIdentifier>("select DISTINCT SubscriptionId ,StudentId from Student where SubscriptionId IN ("+ values + ") AND Classe = ?", args);
            return ids;
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
        }
        return [];
    }
    /// <summary>
    /// Same placeholder scheme as GetAllStudentIdsFromClasse, filtering on NiveauCode; the value is
    /// appended last so it binds to the NiveauCode placeholder.
    /// </summary>
    internal async Task<IEnumerable<SubscriptionStudentIdentifier>> GetAllStudentIdsFromNiveau(string? value, Guid[] subs)
    {
        try
        {
            if (subs == null || !subs.Any()) return Enumerable.Empty<SubscriptionStudentIdentifier>();
            var values = string.Join(",", subs.Select(x => "?"));
            var args = subs.Select(x => (object)x.ToString()).Append(value).ToArray();
            IEnumerable<SubscriptionStudentIdentifier> ids = await conn.QueryAsync<SubscriptionStudentIdentifier>("select DISTINCT SubscriptionId ,StudentId from Student where SubscriptionId IN (" + values + ") AND NiveauCode = ?", args);
            return ids;
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
        }
        return [];
    }
    /// <summary>
    /// Same as the two filtered queries without the extra condition, so no trailing argument is
    /// appended; DISTINCT collapses repeated subscription and student pairs.
    /// </summary>
    internal async Task<IEnumerable<SubscriptionStudentIdentifier>> GetAllStudentIds(Guid[] subs)
    {
        try
        {
            if (subs == null || !subs.Any()) return Enumerable.Empty<SubscriptionStudentIdentifier>();
            var values = string.Join(",", subs.Select(x => "?"));
            var args = subs.Select(x => (object)x.ToString()).ToArray();
            IEnumerable<SubscriptionStudentIdentifier> ids = await conn.QueryAsync<SubscriptionStudentIdentifier>("select DISTINCT SubscriptionId ,StudentId from Student where SubscriptionId IN (" + values + ")", args);
            return ids;
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format("Failed to retrieve data. {0}", ex.Message);
        }
        return [];
    }

    /// <summary>
    /// Replaces every Feature row of the subscription: subscription-level features use the
    /// subscription id as UserId, and child features use the dictionary key. A null argument
    /// returns NoChanges without touching the database; an exception breaks into an attached
    /// debugger and returns Error.
    /// </summary>
    public async Task<MessageProcessResult> UpdateFeatures(SubFeatures features, Guid sub)
    {
        if(features == null) return MessageProcessResult.NoChanges;
        try
        {
            // The delete runs before the new rows are built, so an exception during mapping leaves
            // the subscription with no Feature rows and returns Error.
            await conn.ExecuteAsync("DELETE FROM Feature WHERE SubscriptionId = ?", sub);
            var newFeatures = new List<FeatureDto>();
            if (features.Features != null && features.Features.Any())
            {
                newFeatures.AddRange(features.Features.Select(f => new FeatureDto
                {
                    Id = Guid.NewGuid(),
                    UserId = sub,
                    SubscriptionId = sub,
                    Code = f.Code,
                    TitleFr = f.Title.French,
                    DescriptionFr = f.Description.French,
                    TitleAr = f.Title.Arabic,
                    DescriptionAr = f.Description.Arabic,
                    TitleEn = f.Title.English,
                    DescriptionEn = f.Description.English,
                    TitleEs = f.Title.Spanish,
                    DescriptionEs = f.Description.Spanish,
                    Order = f.Order
                }));
            }

            if (features.ChildrenFeatures != null && features.ChildrenFeatures.Any())
            {
                foreach(var child in features.ChildrenFeatures)
                {
                    // A child whose list is null or empty gets no rows, so its previous features
                    // stay deleted.
                    if(child.Value != null && child.Value.Any())
                    {
                        newFeatures.AddRange(child.Value.Select(f => new FeatureDto
                        {
                            Id = Guid.NewGuid(),
                            UserId = child.Key,
                            SubscriptionId = sub,
                            Code = f.Code,
                            TitleFr = f.Title.French,
                            DescriptionFr = f.Description.French,
                            TitleAr = f.Title.Arabic,
                            DescriptionAr = f.Description.Arabic,
                            TitleEn = f.Title.English,
                            DescriptionEn = f.Description.English,
                            TitleEs = f.Title.Spanish,
                            DescriptionEs = f.Description.Spanish,
                            Order = f.Order
                        }));
                    }
                }
            }

            if (newFeatures.Any())
            {
                await conn.InsertAllAsync(newFeatures, true);
            }

            // Success reports MessageProcessResult.NoChanges, the same value as a null input, even
            // after rows were rewritten.
            return MessageProcessResult.NoChanges;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debugger.Break();
            return MessageProcessResult.Error;
        }
    }
}
