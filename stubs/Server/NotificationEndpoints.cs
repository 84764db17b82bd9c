// Stand-in for the product's web API: alerts, push devices, comments with mentions and attachments. A stand-in, data in memory; each answer is computed
// from the request and the store for the session's user and domain.
// Comments live in Store.Comments (ObjectId names the module of QuarevikObjects) and are also kept on
// the records' own comment lists, which their detail calls answer. Attachments live in memory here
// (a restart starts with none); the /Documents paths are outside /api/ and resolve the session
// from the bearer token themselves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using WelveVo.Models;
using WelveVo.Models.Common;
using static WelveVo.Server.ServerApp;

namespace WelveVo.Server
{
    public static class NotificationEndpoints
    {
        /// <summary>Module name (QuarevikObjects) to the entity type alerts carry.</summary>
        static readonly Dictionary<string, string> AlertTypes = new Dictionary<string, string>
        {
            ["WorkOrder"] = "WO", ["ServiceRequest"] = "SR", ["AssetInventory"] = "AI", ["Inspection"] = "IN", ["ConditionAssesment"] = "CA"
        };

        public static void Map(WebApplication app, Store store)
        {
            store.Comments = store.Comments ?? new List<CommentsVM>();
            foreach (var group in store.Comments.GroupBy(c => (c.ObjectId, c.EntityId)).ToList())
                KeepOnRecord(store, group.Key.ObjectId, group.Key.EntityId);

            // CommentService.MentionEmployees: the domain's active employees with a user account, but the caller.
            app.MapGet("/api/comments/mentions/users", (HttpContext context) =>
            {
                var session = Session.Of(context);
                return Json(store.Lookups.Employees
                    .Where(e => e.UserID > 0 && (e.IsActive ?? true) && (e.DomainID == 0 || e.DomainID == session.DomainID)
                        && e.EmployeeID != session.User.EmployeeID)
                    .OrderBy(e => e.FullName)
                    .Select(e => new CommentMentionVM { id = e.EmployeeID, name = e.FullName, username = e.FullName }).ToList());
            });

            // CommentService.AddComment: keeps the comment for the record and alerts each mentioned ("{{u:EmployeeID}}") user.
            app.MapPost("/api/comments/{entityId:int}/", async (HttpContext context, int entityId) =>
            {
                var session = Session.Of(context);
                var comment = await Body<CommentsVM>(context.Request);
                if (comment == null || string.IsNullOrWhiteSpace(comment.Body))
                    return Fail("The comment is empty.", 400);
                var module = store.Lookups.QuarevikObjects.FirstOrDefault(o => o.ObjectID == comment.ObjectId);
                if (module == null)
                    return Fail("Unknown object " + comment.ObjectId + ".", 400);
                comment.CommentID = NextId(store.Comments.Select(c => c.CommentID));
                comment.EntityId = entityId;
                comment.UserID = comment.UserID > 0 ? comment.UserID : session.User.UserID;
                comment.UserName = store.Users.FirstOrDefault(u => u.UserID == comment.UserID)?.UserName ?? session.User.UserName;
                comment.CreatedDate = DateTime.Now;
                comment.CanEdit = comment.CanDelete = comment.UserID == session.User.UserID;
                store.Comments.Add(comment);
                var label = KeepOnRecord(store, comment.ObjectId, entityId);

                var mentioned = Regex.Matches(comment.Body, @"\{\{u:(\d+)\}\}").Select(m => int.Parse(m.Groups[1].Value)).Distinct();
                foreach (var user in mentioned.Select(id => store.Users.FirstOrDefault(u => u.EmployeeID == id)).Where(u => u != null && u.UserID != session.User.UserID))
                    store.Alerts.Add(new NotificationAlertVM
                    {
                        NotificationAlertID = NextId(store.Alerts.Select(a => a.NotificationAlertID)),
                        UserID = user.UserID,
                        Text = "You were mentioned in a comment on " + label,
                        EntityType = AlertTypes.TryGetValue(module.ObjectName, out var type) ? type : module.ObjectName,
                        EntityID = entityId,
                        CreatedDate = DateTime.Now
                    });
                return Json(comment);
            });

            // AttachmentService.GetAndroidAttachmentsForModule: the record's attachments, newest first.
            var attachments = new List<(int DomainID, AttachmentVM Attachment, byte[] Content)>();
            app.MapGet("/Documents/FetchAttachmentsForModule", (HttpContext context) =>
            {
                var session = store.Resolve(context.Request);
                if (session == null)
                    return Fail("No bearer token.", 401);
                int.TryParse(context.Request.Query["entityId"], out var entityId);
                var objectId = ObjectId(store, context.Request.Query["moduleName"]);
                return Json(attachments.Where(a => a.DomainID == session.DomainID && a.Attachment.EntityId == entityId && a.Attachment.ObjectId == objectId)
                    .Select(a => a.Attachment).OrderByDescending(a => a.DocID).ToList());
            });

            // GetMobileAttachmentByteArray / GetFullAttachmentByteArray: the stored bytes of a file or image.
            foreach (var path in new[] { "/Documents/DownloadMobileAttachment", "/Documents/Download" })
                app.MapGet(path, (HttpContext context) =>
                {
                    var session = store.Resolve(context.Request);
                    if (session == null)
                        return Fail("No bearer token.", 401);
                    int.TryParse(context.Request.Query["DocId"], out var docId);
                    var found = attachments.FirstOrDefault(a => a.DomainID == session.DomainID && a.Attachment.DocID == docId);
                    return found.Content == null ? Fail("Document " + docId + " not found.", 404) : Results.Bytes(found.Content, "application/octet-stream");
                });

            // UploadAttachmentImage: one multipart file, named by its part; answers the new AttachmentVM.
            app.MapPost("/api/mobile/Attachments/uploadAttachmentImage/{entityId:int}/{objectId:int}", async (HttpContext context, int entityId, int objectId) =>
            {
                var form = await context.Request.ReadFormAsync();
                var file = form.Files.FirstOrDefault();
                if (file == null || file.Length == 0)
                    return Fail("No file was sent.", 400);
                using var buffer = new MemoryStream();
                await file.CopyToAsync(buffer);
                var name = string.IsNullOrWhiteSpace(file.FileName) ? file.Name : file.FileName.Trim('"');
                var attachment = new AttachmentVM { FileName = name, DocDesc = name, EntityId = entityId, ObjectId = objectId, IsLink = false, IsImage = true };
                return Json(Keep(attachments, Session.Of(context), attachment, buffer.ToArray()));
            });

            // UploadAttachmentUrl: a link (DocPath) kept as the record's attachment.
            app.MapPost("/api/mobile/Attachments/uploadAttachmentUrl/", async (HttpContext context) =>
            {
                var link = await Body<AttachmentVM>(context.Request);
                if (link == null || string.IsNullOrWhiteSpace(link.DocPath))
                    return Fail("The link has no URL.", 400);
                link.IsLink = true;
                link.IsImage = false;
                return Json(Keep(attachments, Session.Of(context), link, null));
            });

            // AttachmentService.DeleteImage: removes the document of the session's domain.
            app.MapDelete("/api/attachments/delete/{docId:int}", (HttpContext context, int docId) =>
            {
                var removed = attachments.RemoveAll(a => a.DomainID == Session.Of(context).DomainID && a.Attachment.DocID == docId);
                return removed > 0 ? Json(true) : Fail("Document " + docId + " not found.", 404);
            });
        }

        static AttachmentVM Keep(List<(int DomainID, AttachmentVM Attachment, byte[] Content)> attachments, Session session, AttachmentVM attachment, byte[] content)
        {
            attachment.DocID = NextId(attachments.Select(a => a.Attachment.DocID));
            attachment.DocDetailID = attachment.DocID;
            attachment.ModifiedDate = DateTime.Now.ToString("MM/dd/yyyy");
            if (attachment.IsLink != true)
                attachment.DocPath = "/Documents/Download?DocId=" + attachment.DocID;
            attachments.Add((session.DomainID, attachment, content));
            return attachment;
        }

        static int ObjectId(Store store, string moduleName) =>
            store.Lookups.QuarevikObjects.FirstOrDefault(o => string.Equals(o.ObjectName, moduleName, StringComparison.OrdinalIgnoreCase))?.ObjectID ?? -1;

        /// <summary>Sets the record's comment list (oldest first) from Store.Comments; answers the record's label for alerts.</summary>
        static string KeepOnRecord(Store store, int objectId, int entityId)
        {
            var list = store.Comments.Where(c => c.ObjectId == objectId && c.EntityId == entityId).OrderBy(c => c.CreatedDate).ToList();
            switch (store.Lookups.QuarevikObjects.FirstOrDefault(o => o.ObjectID == objectId)?.ObjectName)
            {
                case "WorkOrder":
                    var wo = store.WorkOrders.FirstOrDefault(w => w.WOID == entityId);
                    if (wo != null) wo.WOComments = list;
                    return wo?.WONumber ?? "work order " + entityId;
                case "ServiceRequest":
                    var sr = store.ServiceRequests.FirstOrDefault(s => s.SRID == entityId);
                    if (sr != null) sr.SRComments = list;
                    return sr?.SRNumber ?? "service request " + entityId;
                case "AssetInventory":
                    var asset = store.Assets.FirstOrDefault(a => a.AssetID == entityId);
                    if (asset != null) asset.Comments = list;
                    return asset?.AssetNumber ?? "asset " + entityId;
                case "Inspection":
                    var inspection = store.Inspections.FirstOrDefault(i => i.InspectionID == entityId);
                    if (inspection != null) inspection.CommentsVM = list;
                    return "inspection " + entityId;
                case "ConditionAssesment":
                    var ca = store.ConditionAssessments.FirstOrDefault(c => c.AssesmentID == entityId);
                    if (ca != null) ca.CommentsVM = list;
                    return "assessment " + entityId;
                default:
                    return "record " + entityId;
            }
        }
    }
}
