/*
 * Shows the comments of one record in a module and lets the user post new ones with @-mentions of
 * employees. The activity reads the record id and module name from its intent and loads the
 * employees who can be mentioned. It then fetches the record through the matching service and
 * binds its comments to a list adapter. Typing '@' at the start or after whitespace makes
 * TextWatcher open a MentionUserFragment picker, and UpdateMentionUser writes the chosen
 * '@username' into the text and records its position in userList. On send, SaveComment turns the
 * recorded mentions into '{{u:id}}' placeholders, posts the comment through CommentService and
 * reloads the record to refresh the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Models.ConditionAssessment;
using WelveVo.Models.Inspection;
using WelveVo.Models.ServiceRequest;
using WelveVo.Models.WorkOrder;
using WelveVo.Services;
using Xamarin.Essentials;
using static Android.App.ActionBar;

namespace WelveVo.Droid
{
    /// <summary>
    /// Locked to portrait, and because Orientation is declared as a handled configuration change,
    /// Android does not recreate the activity (and re-run OnCreate's network loads) when the device
    /// orientation changes.
    /// </summary>
    [Activity(Label = "CommentActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class CommentActivity : AppCompatActivity, View.IOnClickListener
    {
        /// <summary>
        /// Employees offered for mentions; GetMentionUsers replaces this list object, and the same
        /// object is then shared with TextWatcher and the comments adapter.
        /// </summary>
        public List<CommentMentionVM> mentionList = new List<CommentMentionVM>();
        /// <summary>
        /// Module name from the intent's "Module" extra; it must match one of the case labels in
        /// ReloadEntity and SaveComment exactly, including the "ConditionAssesment" spelling.
        /// </summary>
        public string objectName = string.Empty;
        public IList<CommentsVM> comments = new List<CommentsVM>();
        private ListView commentsListView;
        private ImageButton btn_Send;
        /// <summary>
        /// Mentions picked so far for the text being typed: the key is the character index where
        /// the '@' was typed, the value is the username. UpdateMentionUser fills it, SaveComment
        /// reads it, and it is cleared after each successful send.
        /// </summary>
        private Dictionary<int, string> userList;
        private int commentLength;
        private Android.Support.V7.Widget.Toolbar toolbar;

        public CommentMentionVM selectedItem;
        private int UserID;
        private ProgressDialog progress;
        private TextView txtNoItm;
        /// <summary>
        /// Id of the record whose comments are shown, from the intent's "Id" extra; it is used both
        /// to load the record and to post comments to it.
        /// </summary>
        public int entityID;
        private LookupService lookupService;
        private CommentService commentService;
        private WorkOrderService workOrderService;
        private ServiceRequestService serviceRequestService;
        private AssetInventoryService assetService;
        private CommentsVM editedComment = new CommentsVM();
        /// <summary>
        /// Id given to the first of the two fixed mention entries; the second one gets MentionID +
        /// 1. SaveComment uses both values to tell these entries apart from real employees.
        /// </summary>
        private int MentionID;
        private CommentsAdapter commentsadapter;
        private AutoCompleteTextView autoCompleteTextView1;
        private InspectionService inspectionService;
        private ConditionAssessmentService assessmentService;

        /// <summary>
        /// Each service is taken from its shared Instance, so all activities use the same service
        /// objects.
        /// </summary>
        public CommentActivity()
        {
            lookupService = LookupService.Instance;
            commentService = CommentService.Instance;
            workOrderService = WorkOrderService.Instance;
            serviceRequestService = ServiceRequestService.Instance;
            assetService = AssetInventoryService.Instance;
            inspectionService = InspectionService.Instance;
            assessmentService = ConditionAssessmentService.Instance;
        }

        /// <summary>
        /// The order matters: mention users must be loaded before InItViews hands mentionList to
        /// TextWatcher, because GetMentionUsers assigns a new list object. InItViews must find the
        /// views before SetUsernames and ReloadEntity use them. Because this is async void, any
        /// exception is handled by the catch below.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.cmtActivity);
            try
            {
                // The progress dialog stays up until the comments are loaded or an error is
                // reported.
                progress = ProgressBarLoader.show(this, "Please wait...");
                entityID = Intent.Extras.GetInt("Id");
                objectName = Intent.Extras.GetString("Module");
                SetToolBar();
                await GetMentionUsers();
                InItViews();
                autoCompleteTextView1.Adapter = SetUsernames(this);
                await ReloadEntity(objectName);
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                var value = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, value, QuarevikAMCaption.Get("Common", "TitleError"),
                                       null, null);
            }
        }

        /// <summary>
        /// If the call fails, the error is shown here and not rethrown, so OnCreate goes on with
        /// the empty initial mentionList.
        /// </summary>
        private async Task GetMentionUsers()
        {
            try
            {
                this.mentionList = await commentService.MentionEmployees();
                if (this.mentionList.Any())
                {
                    // Based on the last entry in the returned list, not the largest id. For
                    // example, if the last employee has id 42, the two fixed entries get ids 43
                    // and 44; if that id is 0 or less, they get 0 and 1.
                    this.MentionID = this.mentionList.LastOrDefault().id > 0 ? this.mentionList.LastOrDefault().id + 1 : 0;
                    // The two fixed entries are put at the top of the list, and only when at least
                    // one employee was returned.
                    this.mentionList.Insert(0, new CommentMentionVM() { id = this.MentionID, name = "CP", username = "CP" });
                    this.mentionList.Insert(1, new CommentMentionVM() { id = this.MentionID + 1, name = "311", username = "311" });
                }
            }
            catch (Exception ex)
            {
                var value = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, value, QuarevikAMCaption.Get("Common", "TitleError"),
                                       null, null);
            }
        }

        /// <summary>
        /// Looks up the views, wires the send button and the mention watcher, and reads the
        /// logged-in user id that the comments adapter receives.
        /// </summary>
        private void InItViews()
        {
            try
            {
                userList = new Dictionary<int, string>();
                txtNoItm = FindViewById<TextView>(Resource.Id.txt_No_Items_Comments);
                UserID = Preferences.Get("UserID", 0);
                btn_Send = FindViewById<ImageButton>(Resource.Id.btnSend);
                btn_Send.SetOnClickListener(this);
                AndroidHelper.FontIcons.SetImageButtonIcon(this, btn_Send, Resource.String.Send, Resource.Color.btn_send_bkg, 30);
                commentsListView = FindViewById<ListView>(Resource.Id.lstComments);
                // AlwaysScroll together with StackFromBottom keeps the list pinned to its newest
                // items at the bottom whenever the data changes.
                commentsListView.TranscriptMode = TranscriptMode.AlwaysScroll;
                commentsListView.StackFromBottom = true;
                autoCompleteTextView1 = FindViewById<AutoCompleteTextView>(Resource.Id.autoCompleteTextView1);
                autoCompleteTextView1.AddTextChangedListener(new TextWatcher(this.autoCompleteTextView1, this.mentionList, this));
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                var value = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, value, QuarevikAMCaption.Get("Common", "TitleError"),
                                       null, null);
            }
        }

        public void UpdateMentionUser(CommentMentionVM item)
        {
            try
            {
                // SelectionStart is still read from the unchanged view here, because only the
                // local string has been edited at this point.
                string text = this.autoCompleteTextView1.Text.Remove(autoCompleteTextView1.SelectionStart - 1, 1);
                if (this.userList.ContainsKey(autoCompleteTextView1.SelectionStart - 1))
                {
                    this.userList[autoCompleteTextView1.SelectionStart - 1] = item.username;
                }
                else
                {
                    this.userList.Add(autoCompleteTextView1.SelectionStart - 1, item.username);
                }

                StringBuilder str = new StringBuilder(text);
                str.Insert(autoCompleteTextView1.SelectionStart - 1, "@" + item.username);
                        text = str.ToString();
                autoCompleteTextView1.Text = text;
                // Puts the cursor after the last non-blank character of the new text.
                autoCompleteTextView1.SetSelection(autoCompleteTextView1.Text.Trim().ToString().Trim().Length);
            }
            catch (Exception ex)
            {
                var value = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, value, QuarevikAMCaption.Get("Common", "TitleError"),
                                       null, null);
            }
        }

        private void AddLoggedInEmployee()
        {
            CommentMentionVM loginEmployee = new CommentMentionVM()
            {
                id = Preferences.Get("EmployeeID", 0),
                name = Preferences.Get("EmployeeName", string.Empty),
                username = Preferences.Get("EmployeeName", string.Empty)
            };
            if (!this.mentionList.Any(p => p.username.Equals(Preferences.Get("EmployeeName", string.Empty))))
            {
                this.mentionList.Add(loginEmployee);
            }
        }

        private ArrayAdapter<string> SetUsernames(Context context)
        {
            try
            {
                string loggedInEmployee = "@" + Preferences.Get("Username", string.Empty);
                string[] usernames = new string[this.mentionList.Count];
                for (int i = 0; i < this.mentionList.Count; i++)
                {
                    usernames[i] = "@" + this.mentionList[i].username;
                }
                List<string> Employees = usernames.Distinct().ToList();
                if (Employees.Any() && loggedInEmployee != null && Employees.Contains(loggedInEmployee))
                {
                    Employees.Remove(loggedInEmployee);
                }

                var EmployeeAutoComplete = new ArrayAdapter<string>(this, Resource.Layout.custom_autocomplete_suggestion, Resource.Id.autotext, Employees);
                EmployeeAutoComplete.SetDropDownViewResource(Resource.Layout.custom_autocomplete_dropdown);
                return EmployeeAutoComplete;
            }
            catch (Exception ex)
            {
                var value = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, value, QuarevikAMCaption.Get("Common", "TitleError"),
                                       null, null);
                return null;
            }
        }

        private void SetToolBar()
        {
            try
            {
                toolbar = (Android.Support.V7.Widget.Toolbar)FindViewById(Resource.Id.toolBarComment);
                toolbar.SetTitleTextColor((int)Color.White);
                toolbar.Title = QuarevikAMCaption.Get("Common", "TitleComment");
                toolbar.OverflowIcon = ContextCompat.GetDrawable(this, Resource.Drawable.abc_ic_menu_overflow_material);
                SetSupportActionBar(toolbar);
                if (this.SupportActionBar != null)
                {
                    this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    this.SupportActionBar.SetDisplayShowHomeEnabled(true);
                }
                // The navigation (up) button closes this activity.
                toolbar.NavigationClick += (sender, e) =>
                {
                    Finish();
                };
                CustomColor.SetToolbarBgColor(this, Resource.Color.headerColor, toolbar);
            }
            catch (Exception ex)
            {
                var value = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, value, QuarevikAMCaption.Get("Common", "TitleError"),
                                       null, null);
            }
        }

        /// <summary>
        /// Fetches the whole record for the module and takes its comment collection. The 'as' cast
        /// yields null if the collection is not an IList, and ReOrderComments then shows the
        /// no-items message. For a module name that matches no case, the current comments are shown
        /// again.
        /// </summary>
        private async Task ReloadEntity(string moduleName)
        {
            try
            {
                switch (moduleName)
                {
                    case "AssetInventory":
                        {
                            AssetVM asset = await assetService.GetAsset(entityID);
                            comments = asset.Comments as IList<CommentsVM>;
                            break;
                        }

                    case "WorkOrder":
                        {
                            WorkOrderVM workOrder = await workOrderService.GetWorkOrder(entityID, true);
                            comments = workOrder.WOComments as IList<CommentsVM>;
                            break;
                        }
                    case "ServiceRequest":
                        {
                            ServiceRequestVM service = await serviceRequestService.GetServiceRequest(entityID, true);
                            comments = service.SRComments as IList<CommentsVM>;
                            break;
                        }
                    case "Inspection":
                        {
                            InspectionVM inspection = await inspectionService.GetInspection(entityID);
                            comments = inspection.CommentsVM as IList<CommentsVM>;
                            break;
                        }
                    case "ConditionAssesment":
                        {
                            ConditionAssessmentVM assessment = await assessmentService.GetAssessmentForID(entityID);
                            comments = assessment.CommentsVM as IList<CommentsVM>;
                            break;
                        }
                }
                ReOrderComments(comments);
                autoCompleteTextView1.Text = string.Empty;//* CLEARING EDITTEXT 
            }
            catch (Exception ex)
            {
                var value = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, value, QuarevikAMCaption.Get("Common", "TitleError"),
                                       null, null);
            }
        }

        /// <summary>
        /// Toggles the no-items label, copies the comments into a new list and binds it. The first
        /// call creates the adapter, and later calls pass the new list and the mention list to the
        /// existing one through UpdateList.
        /// </summary>
        private void ReOrderComments(IList<CommentsVM> commentlist)
        {
            try
            {
                if (commentlist != null && commentlist.Any())
                {
                    txtNoItm.Visibility = ViewStates.Gone;
                    txtNoItm.Text = string.Empty;
                }
                else
                {
                    txtNoItm.Visibility = ViewStates.Visible;
                    txtNoItm.Text = QuarevikAMCaption.Get("Common", "MsgNoItemsAvailable");
                }
                comments = commentlist != null ? commentlist.ToList() : new List<CommentsVM>();
                if (commentsListView.Adapter == null)
                {
                    commentsadapter = new CommentsAdapter(this, comments, UserID, mentionList);
                    this.commentsListView.Adapter = commentsadapter;
                }
                else
                {
                    commentsadapter.UpdateList(comments, mentionList);
                }
            }
            catch (Exception ex)
            {
                var value = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, value, QuarevikAMCaption.Get("Common", "TitleError"),
                                       null, null);
            }
        }

        /// <summary>
        /// Only the send button is handled; because this is async void, the catch here keeps errors
        /// from the send path inside the activity.
        /// </summary>
        public async void OnClick(View v)
        {
            try
            {
                if (v.Id == Resource.Id.btnSend)
                {
                    await BtnSendClickedAsync();
                }
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                var value = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, value, QuarevikAMCaption.Get("Common", "TitleError"),
                                       null, null);
            }
        }

        /// <summary>
        /// Empty text is ignored. Text over 250 characters shows a warning instead of being saved;
        /// the length is measured before SaveComment expands mentions into placeholders and markup.
        /// </summary>
        private async Task BtnSendClickedAsync()
        {
            try
            {
                if (!string.IsNullOrEmpty(this.autoCompleteTextView1.Text))
                {
                    if (this.autoCompleteTextView1.Text.Length <= 250)
                    {
                        // A new CommentsVM is made for each send, so every send posts a new
                        // comment.
                        editedComment = new CommentsVM();
                        editedComment.EntityId = entityID;
                        editedComment.Body = this.autoCompleteTextView1.Text;
                        editedComment.UserID = editedComment.CommentID > 0 ? editedComment.UserID : Preferences.Get("UserID", 0);
                        await SaveComment(editedComment);
                        autoCompleteTextView1.Text = "";
                        // Recorded mention positions only apply to the text just sent, so they are
                        // cleared along with the box.
                        this.userList.Clear();
                    }
                    else
                    {
                        DialogAlert.Show(this, QuarevikAMCaption.Get("Common", "WarningMsg"), QuarevikAMCaption.Get("Common", "TitleWarning"), QuarevikAMCaption.Get("Common", "TitleError"), null);
                    }
                }
            }
            catch (Exception ex)
            {
                var value = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, value, QuarevikAMCaption.Get("Common", "TitleError"),
                                       null, null);
            }
        }

        /// <summary>
        /// Converts mentions, resolves the module's object id, posts the comment and then reloads
        /// the record. The progress dialog is dismissed on every path: after the reload, on a null
        /// result and in the catch.
        /// </summary>
        private async Task SaveComment(CommentsVM commentsVM)
        {
            try
            {
                QuarevikObjectVM quarevikObject = null;
                progress = ProgressBarLoader.show(this, "Please wait...");
                // The conversion runs only if the body has an '@' not preceded by a word character
                // and followed by word characters, and at least one mention was picked from the
                // list.
                if (System.Text.RegularExpressions.Regex.Matches(commentsVM.Body, @"(?<!\w)@\w+").Count > 0 && this.userList.Any())
                {
                    foreach (var userEntry in this.userList)
                    {
                        string employeeName = userEntry.Value;
                        // Underscores become spaces before the lookup, so the name must match the
                        // mention list's username in that form.
                        employeeName = employeeName.ToString().Replace("@", "").Replace("_", " ");
                        if (!string.IsNullOrEmpty(employeeName))
                        {
                            // SingleOrDefault throws if two entries share the username; the catch
                            // below then reports the error and nothing is posted.
                            CommentMentionVM employee = this.mentionList.Where(e => e.username.Equals(employeeName)).SingleOrDefault();
                            if (employee != null)
                            {
                                // Mentions of the two fixed entries are not turned into
                                // placeholders.
                                if (employee.id != this.MentionID && employee.id != (this.MentionID + 1))
                                {
                                    // Every '@' in the body is removed, not only the one for this
                                    // name. For example, "Hi @jdoe" becomes "Hi jdoe", and the
                                    // next step makes it "Hi {{u:7}}" for id 7.
                                    commentsVM.Body = commentsVM.Body.ToString().Replace("@", "");
                                    // The replacement affects every whole-word occurrence of the
                                    // name, even one that was not typed as a mention.
                                    commentsVM.Body = System.Text.RegularExpressions.Regex.Replace(commentsVM.Body, @"(?<!\w)" + System.Text.RegularExpressions.Regex.Escape(employeeName) + @"(?!\w)", "{{u:" + employee.id + "}}");
                                }
                            }
                        }
                    }
                    // Wraps the converted body in a paragraph and turns spaces into &nbsp;, so "Hi
                    // {{u:7}}" is sent as "<p>Hi&nbsp;{{u:7}}</p>". Bodies without mentions are
                    // sent as typed.
                    commentsVM.Body = "<p>" + commentsVM.Body.Replace(" ", "&nbsp;") + "</p>";
                }
                switch (objectName)
                {
                    case "AssetInventory":
                        {
                            quarevikObject = lookupService.GetQuarevikObject("AssetInventory");
                            break;
                        }
                    case "WorkOrder":
                        {
                            quarevikObject = lookupService.GetQuarevikObject("WorkOrder");
                            break;
                        }
                    case "ServiceRequest":
                        {
                            quarevikObject = lookupService.GetQuarevikObject("ServiceRequest");
                            break;
                        }
                    case "Inspection":
                        {
                            quarevikObject = lookupService.GetQuarevikObject("Inspection");
                            break;
                        }
                    case "ConditionAssesment":
                        {
                            quarevikObject = lookupService.GetQuarevikObject("ConditionAssesment");
                            break;
                        }
                }
                // If the module name is not one of the five cases, quarevikObject is still null
                // here. The exception is then caught and the progress dialog is dismissed.
                commentsVM.ObjectId = quarevikObject.ObjectID;
                // A null result means the comment was not saved; the text box is cleared by the
                // caller either way.
                var result = await commentService.AddComment(entityID, commentsVM);
                if (result != null )
                {
                    await ReloadEntity(objectName);
                    ProgressBarLoader.Dismiss(progress);
                }
                else
                {
                    ProgressBarLoader.Dismiss(progress);
                    var value = QuarevikAMCaption.Get("Common", "LblCommentNotSaved");
                    DialogAlert.Show(this, value, QuarevikAMCaption.Get("Common", "TitleError"),
                                        null, null);
                }
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                var value = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, value, QuarevikAMCaption.Get("Common", "TitleError"),
                                       null, null);
            }
        }
    }

    /// <summary>
    /// Watches the comment box and opens the mention picker when '@' is typed at the start of the
    /// text or after whitespace. It keeps the activity's mentionList object as it was when the
    /// watcher was created.
    /// </summary>
    public class TextWatcher : Java.Lang.Object, ITextWatcher
    {
        private CommentActivity commentActivity;
        private AutoCompleteTextView autoCompleteTextView1;
        private List<CommentMentionVM> mentionList = new List<CommentMentionVM>();

        public TextWatcher(AutoCompleteTextView autoCompleteTextView1, List<CommentMentionVM> mentionList, CommentActivity commentActivity)
        {
            this.commentActivity = commentActivity;
            this.mentionList = mentionList;
            this.autoCompleteTextView1 = autoCompleteTextView1;
        }

        public void AfterTextChanged(IEditable s)
        {
        }

        public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
        {
        }

        /// <summary>
        /// Runs only when characters were added (count != 0), so deleting text never opens the
        /// picker.
        /// </summary>
        public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
        {
            if (s.Length() == 0)
            {
                return;
            }
            try
            {
                // A drop-down height of 0 hides the text box's own suggestion list; picking a user
                // goes through the picker dialog instead.
                autoCompleteTextView1.DropDownHeight = 0;
                if (!string.IsNullOrWhiteSpace(autoCompleteTextView1.Text) && count != 0)
                {
                    //Get the current info
                    string mentionText = GetMentionText();

                    if (!string.IsNullOrWhiteSpace(mentionText))
                    {
                        QueryReceived(mentionText);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        //Get the current word where the user is typing
        private string GetMentionText()
        {
            string queryText = "";
            try
            {
                //Get the index where the user's cursor is positioned
                int selectionIndex = autoCompleteTextView1.SelectionEnd;
                //Make sure there's text and that a search text even exists
                if (selectionIndex > 0)
                {
                    // Only a '@' just before the cursor counts, so this runs right after the '@'
                    // is typed.
                    char lastChar = autoCompleteTextView1.Text.ToCharArray()[selectionIndex - 1];
                    if (ContainsText(lastChar.ToString(), "@"))
                    {
                        //Get the position of the cursor
                        int mentionSymbolIndex = autoCompleteTextView1.SelectionStart;
                        //Get the text from the start up to the cursor
                        string CurrentTextBeforeCursor = autoCompleteTextView1.Text.Substring(0, mentionSymbolIndex);
                     string currentMentionName= SubStringAfterLast(CurrentTextBeforeCursor, "@");
                        int position = LastIndexOf(CurrentTextBeforeCursor, "@");
                        // Example: in "Hi @" the '@' at index 3 follows a space, so a query is
                        // returned. In "a@" the '@' follows a letter, so the result stays empty
                        // and no picker opens.
                        if (position == 0 || SpaceBeforeAtSymbol(CurrentTextBeforeCursor, position))
                        {
                            // The whole text before the cursor is returned; QueryReceived only
                            // checks that it is not blank.
                            queryText = CurrentTextBeforeCursor;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var value = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(commentActivity, value, QuarevikAMCaption.Get("Common", "TitleError"),
                                       null, null);
            }

            return queryText;
        }

        /// <summary>
        /// True only when the '@' is not the first character and the character before it is
        /// whitespace according to Java's rules.
        /// </summary>
        private bool SpaceBeforeAtSymbol(string currentTextBeforeCursor, int atSymbolPosition)
        {
            if (atSymbolPosition > 0 && Java.Lang.Character.IsWhitespace(currentTextBeforeCursor.ToList()[atSymbolPosition - 1]))
            {
                return true;
            }
            return false;
        }

        private bool SearchBeginsWithAlphaNumericChar(string providedSearchText)
        {
            return Java.Lang.Character.IsLetterOrDigit((providedSearchText.ToCharArray()[0]));
        }

        private bool SearchIsWithinMaxChars(string providedSearchText, int maxCharacters)
        {
            return providedSearchText.Length >= 1 && !(providedSearchText.Length > maxCharacters);
        }

        private static string SubStringAfterLast(string str, string separator)
        {
            if (IsEmpty(str))
            {
                return str;
            }
            if (IsEmpty(separator))
            {
                return "";
            }
            int pos = str.LastIndexOf(separator);
            if (pos == -1 || pos == str.Length - separator.Length)
            {
                return "";
            }
            return str.Substring(pos + separator.Length);
        }

        /// <summary>
        /// Returns false for null input instead of throwing; with a one-character string this works
        /// as an equality test.
        /// </summary>
        private static bool ContainsText(string seq, string searchSeq)
        {
            if (seq == null || searchSeq == null)
            {
                return false;
            }
            return IndexOf(seq, searchSeq, 0) >= 0;
        }

        private static bool IsEmpty(string str)
        {
            return str == null || str.Length == 0;
        }

        private static int IndexOf(string seq, string searchSeq, int start)
        {
            return seq.ToString().IndexOf(searchSeq.ToString(), start);
        }

        /// <summary>
        /// Searches backwards from the end of the string and returns -1 when either argument is
        /// null.
        /// </summary>
        private static int LastIndexOf(string seq, string searchSeq)
        {
            if (seq == null || searchSeq == null)
            {
                return -1;
            }
            return LastIndexOf(seq, searchSeq, seq.Length);
        }

        private static int LastIndexOf(string cs, string searchChar, int start)
        {
            return cs.ToString().LastIndexOf(searchChar.ToString(), start);
        }

        /// <summary>
        /// Opens a new MentionUserFragment on the activity's support fragment manager and gives it
        /// the shared mention list; the query text itself is not passed to it.
        /// </summary>
        public void QueryReceived(string query)
        {
            if (!string.IsNullOrWhiteSpace(query))
            {
                var dialog = new MentionUserFragment();
                dialog.employeeList = this.mentionList;
                dialog.Show(commentActivity.SupportFragmentManager, dialog.Tag);
            }
        }
    }
}
