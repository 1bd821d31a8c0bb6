/*
 * Runs the repair screen HUD: a top-right list whose rows are buttons that pick repair tasks, and
 * a bottom work panel that shows the active task's title, hint, force gauge, readout and status.
 * The director's RepairStateChanged event and the current stage's TaskChanged event only set a
 * dirty flag. UpdateLive is driven per frame (it subtracts Time.unscaledDeltaTime) and does the
 * work: it follows stage swaps, and every 0.3 seconds compares a signature string to the one from
 * the last rebuild. It rebuilds the list when dirty, restyles rows when only the selection moved,
 * then updates the work panel. Row clicks, digit keys and part buttons all act through the
 * director.
 */
using System.Collections.Generic;
using System.Text;
using RenewKnife.Core;
using RenewKnife.Game.Audio;
using RenewKnife.Game.Flow;
using RenewKnife.Game.Workbench;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RenewKnife.Game.UI
{
    /// <summary>右边的工量清单 + 下边的施作面板。清单行就是按钮（点哪行做哪项，数字键同样换），步骤一眼可见。</summary>
    public sealed class RepairHud
    {
        /// <summary>
        /// Width passed to GetPreferredValues when FitRow measures row text; the computed height
        /// only matches the rendered label while this stays close to the label's real width.
        /// </summary>
        private const float RowTextWidth = 436f;

        /// <summary>
        /// One visible task button: its task, the 1-based number shown in its text, and the last
        /// text applied, which lets SetRowText skip unchanged updates.
        /// </summary>
        private sealed class Row
        {
            public RepairTask Task;
            public int Number;
            public Button Button;
            public string Text;
        }

        private readonly Transform m_Parent;
        private readonly UIRoot m_Root;
        private readonly GameDirector m_Director;
        /// <summary>
        /// List owned by the caller; Build adds the task panel to it.
        /// </summary>
        private readonly List<RectTransform> m_Interactive;

        /// <summary>
        /// The stage whose TaskChanged this HUD is subscribed to; Resubscribe keeps this single
        /// subscription in step with m_Director.Repair.
        /// </summary>
        private RepairStage m_Stage;

        /// <summary>
        /// Requests a full list rebuild on the next UpdateLive.
        /// </summary>
        private bool m_Dirty;
        /// <summary>
        /// Signature of the task list as last drawn; a differing fresh signature marks the list
        /// dirty.
        /// </summary>
        private string m_Signature;
        /// <summary>
        /// Counts down to the next signature poll; it starts at 0, so the first UpdateLive polls at
        /// once.
        /// </summary>
        private float m_SlowTimer;
        /// <summary>
        /// SelectionId the row styles were last drawn for; null never equals a SelectionId, so it
        /// forces a restyle.
        /// </summary>
        private string m_ShownSelection;
        private readonly List<Row> m_Rows = new List<Row>();

        private RectTransform m_TaskList;
        private TMP_Text m_Title;
        private TMP_Text m_HowTo;
        private TMP_Text m_Readout;
        private TMP_Text m_Status;
        private RectTransform m_GaugeRow;
        private ProgressBar m_Force;
        private RectTransform m_Danger;
        /// <summary>
        /// Last safe-force fraction applied to the danger overlay; -1 lies outside 0..1, so the
        /// first gauge update always positions it.
        /// </summary>
        private float m_ShownSafe = -1f;

        /// <summary>
        /// Only stores references; no UI exists until Build is called.
        /// </summary>
        public RepairHud(Transform parent, UIRoot root, GameDirector director, List<RectTransform> interactive)
        {
            m_Parent = parent;
            m_Root = root;
            m_Director = director;
            m_Interactive = interactive;
        }

        /// <summary>
        /// Counts visible rows only, so it can be smaller than the task count when a handle
        /// cleaning task exists.
        /// </summary>
        public int SelectableCount
        {
            get { return m_Rows.Count; }
        }

        /// <summary>
        /// Without a director nothing is built, m_TaskList and m_Title stay null, and the later
        /// refresh methods return early. Both panels are built before RefreshTasks, which needs
        /// m_TaskList, and Resubscribe runs first so IsActive can style the selected row.
        /// </summary>
        public void Build()
        {
            if (m_Director == null)
                return;

            m_Director.RepairStateChanged += OnChanged;
            BuildTaskPanel();
            BuildWorkPanel();
            Resubscribe(m_Director.Repair);
            RefreshTasks();
            UpdateLive();
        }

        /// <summary>
        /// Unhooks both event handlers but leaves the built UI objects in place.
        /// </summary>
        public void Dispose()
        {
            if (m_Director != null)
                m_Director.RepairStateChanged -= OnChanged;
            if (m_Stage != null)
                m_Stage.TaskChanged -= OnChanged;
            m_Stage = null;
        }

        /// <summary>
        /// Returns at once for the same stage object, so repeated calls never double-subscribe;
        /// otherwise the handler moves from the old stage to the new one, and either may be null.
        /// </summary>
        private void Resubscribe(RepairStage stage)
        {
            if (ReferenceEquals(m_Stage, stage))
                return;

            if (m_Stage != null)
                m_Stage.TaskChanged -= OnChanged;
            m_Stage = stage;
            if (m_Stage != null)
                m_Stage.TaskChanged += OnChanged;
        }

        /// <summary>
        /// Handlers only mark the list dirty; UpdateLive does the rebuild, so several events in one
        /// frame cost a single rebuild.
        /// </summary>
        private void OnChanged()
        {
            m_Dirty = true;
        }

        /// <summary>
        /// Index is zero-based into visible rows: with 4 rows, index 3 selects row "4" and index 4
        /// is ignored with no click sound.
        /// </summary>
        public void HandleDigit(int index)
        {
            if (index < 0 || index >= m_Rows.Count)
                return;

            GameAudio.PlayOneShot("ui_click", 1f);
            Select(m_Rows[index].Task);
        }

        private void BuildTaskPanel()
        {
            // Anchor and pivot both sit at the top-right corner, so the offset (-24, -272) moves
            // the panel left and down from that corner; width is fixed at 500 and height follows
            // content.
            RectTransform panel = UIKit.WoodPanel(m_Parent, "Repairs", 18, 8f);
            panel.anchorMin = new Vector2(1f, 1f);
            panel.anchorMax = new Vector2(1f, 1f);
            panel.pivot = new Vector2(1f, 1f);
            panel.anchoredPosition = new Vector2(-24f, -272f);
            panel.sizeDelta = new Vector2(500f, 0f);
            UIKit.FitContent(panel.gameObject, false, true);

            UIKit.Label(panel, Loc.Get("ui.repair.title"), 26f, UIKit.BrassLight, TextAlignmentOptions.TopLeft, FontStyles.Bold);
            m_TaskList = UIKit.Column(panel, 8f, TextAnchor.UpperLeft);
            m_Interactive.Add(panel);
        }

        /// <summary>
        /// Destroys and recreates every row. m_Dirty is cleared first, so an event raised during
        /// the rebuild leaves it set for the next update. With no list or no knife the rows stay
        /// empty and the signature is not updated.
        /// </summary>
        private void RefreshTasks()
        {
            m_Dirty = false;
            m_Rows.Clear();
            if (m_TaskList == null)
                return;

            UIKit.ClearChildren(m_TaskList);

            KnifeState knife = m_Director.CurrentKnife;
            PlayerProfile profile = m_Director.Profile;
            if (knife == null)
                return;

            // The same task list feeds both the rows and the signature, so the signature describes
            // exactly what is drawn.
            List<RepairTask> tasks = RepairModel.Tasks(knife);
            m_Signature = Signature(knife, profile, tasks);

            bool laterPending = false;
            int number = 0;
            for (int i = 0; i < tasks.Count; i++)
            {
                RepairTask task = tasks[i];
                // Handle cleaning gets no row and no number. Numbers count only visible rows, so
                // digit index 0 always maps to the row shown as 1.
                if (task.Kind == RepairKind.CleanHandle)
                {
                    // Any unfinished handle cleaning task adds the "handle later" note below the
                    // rows.
                    if (!task.Done)
                        laterPending = true;
                    continue;
                }

                number++;
                Row row = new Row();
                row.Task = task;
                row.Number = number;
                // The active flag drives both the button style and the selected ink colors chosen
                // in RowText.
                bool active = IsActive(task);
                row.Text = RowText(task, number, knife, profile, active);
                // The lambda captures the per-iteration task variable, so each button selects its
                // own task.
                row.Button = UIKit.Button(m_TaskList, row.Text, () => Select(task),
                    active ? ButtonStyle.Selected : ButtonStyle.Secondary, 22f);

                // The label is set to left alignment and normal weight; RowText supplies its own
                // bold markup.
                TMP_Text label = UIKit.ButtonLabel(row.Button);
                if (label != null)
                {
                    label.alignment = TextAlignmentOptions.MidlineLeft;
                    label.fontStyle = FontStyles.Normal;
                }
                FitRow(row);
                m_Rows.Add(row);

                // Buy and make buttons sit directly under the replace-part row, but only while the
                // part still needs to be sourced.
                if (task.Kind == RepairKind.ReplacePart && !task.Done && RepairModel.NeedsPart(knife, task.Part))
                    BuildPartButtons(knife, profile, task.Part);
            }

            if (laterPending)
                UIKit.Label(m_TaskList, Loc.Get("ui.repair.handlelater"), 21f, UIKit.TextMuted, TextAlignmentOptions.TopLeft, FontStyles.Italic);

            // Sharpening blockers replace the done/skip hint with a warning list of localized
            // blocker keys.
            List<string> blockers = RepairModel.SharpenBlockers(knife);
            if (blockers.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<b>").Append(Loc.Get("ui.repair.blocked")).Append("</b>");
                for (int i = 0; i < blockers.Count; i++)
                    sb.Append("\n- ").Append(Loc.Get(blockers[i]));
                UIKit.Label(m_TaskList, sb.ToString(), 21f, UIKit.ToastWarn, TextAlignmentOptions.TopLeft, FontStyles.Normal);
            }
            else
            {
                bool allDone = true;
                for (int i = 0; i < tasks.Count; i++)
                {
                    // Handle cleaning is ignored here, matching the rows above, so every listed
                    // task being done counts as all done.
                    if (!tasks[i].Done && tasks[i].Kind != RepairKind.CleanHandle)
                        allDone = false;
                }
                UIKit.Label(m_TaskList, Loc.Get(allDone ? "ui.repair.alldone" : "ui.repair.canskip"), 21f,
                    allDone ? UIKit.Good : UIKit.TextMuted, TextAlignmentOptions.TopLeft, FontStyles.Bold);
            }

            // The shop button appears only when at least one tool is missing.
            if (RepairUi.MissingTools(knife, profile).Count > 0)
                UIKit.Size(UIKit.Button(m_TaskList, Loc.Get("ui.repair.toshop"), OnShop, ButtonStyle.Ghost, 22f), -1f, 50f, -1f, -1f);

            // Records the selection the rows were just styled for, so the next UpdateLive does not
            // restyle them again.
            m_ShownSelection = SelectionId();
        }

        /// <summary>
        /// Height is the measured text height plus 16 of padding, never below 64: text measuring 70
        /// gives 86, and text measuring 30 gives 64.
        /// </summary>
        private void FitRow(Row row)
        {
            TMP_Text label = UIKit.ButtonLabel(row.Button);
            float height = 64f;
            if (label != null)
                height = Mathf.Max(64f, label.GetPreferredValues(row.Text, RowTextWidth, 0f).y + 16f);
            UIKit.Size(row.Button, -1f, height, -1f, -1f);
        }

        /// <summary>
        /// Both buttons stay clickable or not independently: Buy is always interactable and only
        /// its style shows whether money covers the original price, while Make is disabled without
        /// a file and then shows the file's shop price instead of the part cost.
        /// </summary>
        private void BuildPartButtons(KnifeState knife, PlayerProfile profile, KnifePartKind part)
        {
            KnifeDefinition definition = knife.Definition;
            int originalPrice = RepairModel.OriginalPartPrice(definition, part);
            int replacementCost = RepairModel.ReplacementPartCost(definition, part);
            // A null profile counts as zero money, so Buy then uses the Secondary style.
            int money = profile != null ? profile.Money : 0;
            bool hasFile = RepairUi.Owns(profile, ShopItemId.File);

            RectTransform row = UIKit.Row(m_TaskList, 8f, TextAnchor.MiddleLeft, true, 50f);

            UIKit.Size(UIKit.Button(row, Loc.Format("ui.repair.buypart", new object[] { UIFormat.Money(originalPrice) }),
                () => OnBuyPart(part), money >= originalPrice ? ButtonStyle.Primary : ButtonStyle.Secondary, 20f), -1f, 50f, 1f, -1f);

            string makeText = hasFile
                ? Loc.Format("ui.repair.makepart", new object[] { UIFormat.Money(replacementCost) })
                : Loc.Format("ui.repair.makepart.nofile", new object[] { UIFormat.Money(RepairUi.ShopPrice(ShopItemId.File)) });
            Button make = UIKit.Button(row, makeText, () => OnMakePart(part), ButtonStyle.Secondary, 20f);
            UIKit.Size(make, -1f, 50f, 1f, -1f);
            make.interactable = hasFile;
        }

        /// <summary>
        /// The director decides success; any false result shows the no-money toast. Marking dirty
        /// rebuilds the list on the next update instead of waiting for the signature poll.
        /// </summary>
        private void OnBuyPart(KnifePartKind part)
        {
            if (m_Director.BuyOriginalPart(part))
                m_Root.ShowToast(Loc.Get("ui.repair.partbought"), 3.5f, false);
            else
                m_Root.ShowToast(Loc.Get("ui.repair.nomoney"), 3f, true);
            m_Dirty = true;
        }

        private void OnMakePart(KnifePartKind part)
        {
            if (m_Director.MakeReplacementPart(part))
                m_Root.ShowToast(Loc.Get("ui.repair.partmade"), 3.5f, false);
            else
                m_Root.ShowToast(Loc.Get("ui.repair.nomoney"), 3f, true);
            m_Dirty = true;
        }

        /// <summary>
        /// Phase change happens only after the player accepts the confirm dialog.
        /// </summary>
        private void OnShop()
        {
            GameDirector director = m_Director;
            m_Root.Confirm(Loc.Get("ui.repair.toshop.confirm"), () => director.Go(GamePhase.Shop));
        }

        /// <summary>
        /// Clearing the shown selection guarantees the next UpdateLive restyles rows, even if the
        /// dirty path does not run.
        /// </summary>
        private void Select(RepairTask task)
        {
            m_Director.SelectRepairTask(task.Kind, task.Part);
            m_ShownSelection = null;
        }

        /// <summary>
        /// Kinds must match; ReplacePart rows are further told apart by part, so only the row for
        /// the active part lights up.
        /// </summary>
        private bool IsActive(RepairTask task)
        {
            RepairStage stage = m_Stage;
            if (stage == null)
                return false;

            RepairKind? kind = stage.ActiveKind;
            if (!kind.HasValue || kind.Value != task.Kind)
                return false;

            return task.Kind != RepairKind.ReplacePart || stage.ActivePart == task.Part;
        }

        /// <summary>
        /// Returns "-" when there is no stage or no active kind; otherwise "kind:part" as integers,
        /// for example kind 4 with part 2 gives "4:2". The part is included for every kind.
        /// </summary>
        private string SelectionId()
        {
            RepairStage stage = m_Stage;
            if (stage == null)
                return "-";

            RepairKind? kind = stage.ActiveKind;
            if (!kind.HasValue)
                return "-";

            return ((int)kind.Value).ToString() + ":" + ((int)stage.ActivePart).ToString();
        }

        /// <summary>
        /// Updates style and text in place without rebuilding; used when only the selection
        /// changed.
        /// </summary>
        private void RestyleRows(KnifeState knife)
        {
            PlayerProfile profile = m_Director.Profile;
            for (int i = 0; i < m_Rows.Count; i++)
            {
                Row row = m_Rows[i];
                if (row.Button == null)
                    continue;

                bool active = IsActive(row.Task);
                UIKit.SetStyle(row.Button, active ? ButtonStyle.Selected : ButtonStyle.Secondary);
                SetRowText(row, RowText(row.Task, row.Number, knife, profile, active));
            }
        }

        /// <summary>
        /// Refreshes live values such as percentages between structural changes; styles are left
        /// untouched.
        /// </summary>
        private void RefreshRowTexts(KnifeState knife)
        {
            PlayerProfile profile = m_Director.Profile;
            for (int i = 0; i < m_Rows.Count; i++)
            {
                Row row = m_Rows[i];
                if (row.Button == null)
                    continue;

                SetRowText(row, RowText(row.Task, row.Number, knife, profile, IsActive(row.Task)));
            }
        }

        /// <summary>
        /// Skipping identical text avoids re-measuring and resizing the row on every poll.
        /// </summary>
        private void SetRowText(Row row, string text)
        {
            if (row.Text == text)
                return;

            row.Text = text;
            UIKit.SetButtonText(row.Button, text);
            FitRow(row);
        }

        /// <summary>
        /// Builds rich text: done tasks are struck through with a done tag, pending blocking tasks
        /// get a smaller "required" tag, and a details line follows at 85% size. Selected rows use
        /// the ink color set instead of the normal one.
        /// </summary>
        private static string RowText(RepairTask task, int number, KnifeState knife, PlayerProfile profile, bool selected)
        {
            Color good = selected ? UIKit.InkGood : UIKit.Good;
            Color warn = selected ? UIKit.InkBad : UIKit.ToastWarn;
            Color muted = selected ? UIKit.InkMuted : UIKit.TextMuted;

            StringBuilder sb = new StringBuilder();
            string head = number.ToString() + "  " + RepairUi.TaskLabel(task);
            if (task.Done)
            {
                sb.Append("<b><s>").Append(head).Append("</s></b>  <color=").Append(RepairUi.Hex(good))
                  .Append("><b>").Append(Loc.Get("ui.repair.done")).Append("</b></color>");
            }
            else
            {
                sb.Append("<b>").Append(head).Append("</b>");
                if (task.Blocking)
                {
                    sb.Append("  <size=80%><color=").Append(RepairUi.Hex(warn)).Append("><b>")
                      .Append(Loc.Get("ui.repair.required")).Append("</b></color></size>");
                }
            }

            string details = Details(task, knife, profile, warn);
            if (details.Length > 0)
                sb.Append("\n<size=85%><color=").Append(RepairUi.Hex(muted)).Append('>').Append(details).Append("</color></size>");

            return sb.ToString();
        }

        /// <summary>
        /// Returns the per-kind second line; an empty string means RowText adds no details line.
        /// Live state values are shown only while the task is not done.
        /// </summary>
        private static string Details(RepairTask task, KnifeState knife, PlayerProfile profile, Color warn)
        {
            if (knife == null)
                return "";

            string text;
            switch (task.Kind)
            {
                case RepairKind.FreeMechanism:
                    // For an automatic knife with its button missing, the warning replaces the
                    // whole line, tool status included.
                    if (knife.Definition.Automatic && knife.IsPartMissing(KnifePartKind.Button))
                        return Warn(Loc.Get("ui.repair.buttonfirst"), warn);
                    text = ToolText(ShopItemId.Oil, profile, warn);
                    // Without oil, a note that dry working is allowed follows the tool warning.
                    if (!RepairUi.Owns(profile, ShopItemId.Oil))
                        text = text + " · " + Loc.Get("ui.repair.tool.dryok");
                    if (!task.Done)
                        text = text + " · " + Loc.Format("ui.repair.state.open", new object[] { UIFormat.Percent01(RepairModel.Open01(knife)) });
                    return text;

                case RepairKind.TightenRivets:
                    text = ToolText(ShopItemId.Hammer, profile, warn);
                    if (!task.Done)
                        text = text + " · " + Loc.Format("ui.repair.state.loose", new object[] { UIFormat.Percent01(knife.MaxRivetLooseness()) });
                    return text;

                case RepairKind.GlueCrack:
                    text = ToolText(ShopItemId.RivetKit, profile, warn);
                    if (!task.Done)
                        text = text + " · " + Loc.Format("ui.repair.state.glued", new object[] { UIFormat.Percent01(knife.CrackGlued) });
                    return text;

                case RepairKind.StraightenTip:
                    // A snapped tip replaces the whole line with the snapped warning.
                    if (knife.TipSnapped)
                        return Warn(Loc.Get("ui.repair.state.snapped"), warn);
                    text = ToolText(ShopItemId.Hammer, profile, warn);
                    if (!task.Done)
                        text = text + " · " + Loc.Format("ui.repair.state.bend", new object[] { UIFormat.Dec(Mathf.Abs(RepairModel.TipBendDegrees(knife)), 1) });
                    return text;

                case RepairKind.ReplacePart:
                    // Checks run in order: part still needed, part in the tray but unfitted, then
                    // fitted with its fit quality and a non-original note.
                    PartState part = knife.GetPart(task.Part);
                    if (part == null)
                        return "";
                    if (RepairModel.NeedsPart(knife, task.Part))
                        return Loc.Get("ui.repair.part.choose");
                    if (part.Acquired && !part.Fitted)
                        return Loc.Get("ui.repair.part.tray");
                    if (part.Fitted)
                    {
                        text = Loc.Format("ui.repair.part.fitted", new object[] { UIFormat.Percent01(part.FitQuality) });
                        if (!part.Original)
                            text = text + " · " + Loc.Get("ui.repair.part.notoriginal");
                        return text;
                    }
                    return "";

                default:
                    return "";
            }
        }

        /// <summary>
        /// An owned tool gives plain text; a missing tool gives warning-colored text that includes
        /// its shop price.
        /// </summary>
        private static string ToolText(ShopItemId id, PlayerProfile profile, Color warn)
        {
            string name = RepairUi.ShopName(id);
            if (RepairUi.Owns(profile, id))
                return Loc.Format("ui.repair.tool.have", new object[] { name });

            return Warn(Loc.Format("ui.repair.tool.missing", new object[] { name, UIFormat.Money(RepairUi.ShopPrice(id)) }), warn);
        }

        private static string Warn(string s, Color c)
        {
            return "<color=" + RepairUi.Hex(c) + ">" + s + "</color>";
        }

        /// <summary>
        /// Encodes what changes the list's structure and buttons: each task's kind, part, done and
        /// blocking flags, each part's acquired and fitted flags, money, owned tool count and
        /// whether sharpening is allowed. For example, kind 1 part 0, done and not blocking, writes
        /// "1,0Dn;". Percentages inside row text are not included; RefreshRowTexts keeps those
        /// current.
        /// </summary>
        private static string Signature(KnifeState knife, PlayerProfile profile, List<RepairTask> tasks)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < tasks.Count; i++)
            {
                RepairTask task = tasks[i];
                sb.Append((int)task.Kind).Append(',').Append((int)task.Part)
                  .Append(task.Done ? 'D' : 'o').Append(task.Blocking ? 'B' : 'n').Append(';');
            }

            // Null parts add nothing to the string.
            if (knife.Parts != null)
            {
                for (int i = 0; i < knife.Parts.Count; i++)
                {
                    PartState part = knife.Parts[i];
                    if (part != null)
                        sb.Append(part.Acquired ? 'A' : 'a').Append(part.Fitted ? 'F' : 'f');
                }
            }

            if (profile != null)
            {
                // Money is included because the Buy button's style depends on it.
                sb.Append('|').Append(profile.Money);
                if (profile.Tools != null && profile.Tools.Owned != null)
                    sb.Append('|').Append(profile.Tools.Owned.Count);
            }

            sb.Append('|').Append(RepairModel.CanSharpen(knife) ? 'S' : 's');
            return sb.ToString();
        }

        private void BuildWorkPanel()
        {
            // Anchored at bottom center, raised 106 and 760 wide, with height following content.
            RectTransform panel = UIKit.WoodPanel(m_Parent, "RepairWork", 16, 6f);
            UIKit.Place(panel, new Vector2(0.5f, 0f), new Vector2(0f, 106f), new Vector2(760f, 0f));
            UIKit.FitContent(panel.gameObject, false, true);

            Image background = panel.GetComponent<Image>();
            if (background != null)
            {
                // The background is not a raycast target, so clicks on its empty area pass through
                // it.
                background.raycastTarget = false;
                background.color = UIKit.WithAlpha(UIKit.Wood, 0.86f);
            }

            m_Title = UIKit.Label(panel, "", 26f, UIKit.BrassLight, TextAlignmentOptions.TopLeft, FontStyles.Bold);
            m_HowTo = UIKit.Label(panel, "", 22f, UIKit.TextLight, TextAlignmentOptions.TopLeft, FontStyles.Normal);

            m_GaugeRow = UIKit.Row(panel, 12f, TextAnchor.MiddleLeft, false, 26f);
            UIKit.Size(UIKit.Label(m_GaugeRow, Loc.Get("ui.repair.force"), 22f, UIKit.TextMuted, TextAlignmentOptions.MidlineLeft, FontStyles.Bold), 90f, 26f, -1f, -1f);
            m_Force = new ProgressBar(m_GaugeRow, UIKit.Good, false);
            UIKit.Size(m_Force.Root, 610f, 18f, -1f, -1f);

            // Red overlay child of the force bar spanning from the safe fraction to the bar's end;
            // the initial 0.85 is replaced on the first gauge update.
            m_Danger = UIKit.Rect("Danger", m_Force.Root);
            m_Danger.anchorMin = new Vector2(0.85f, 0f);
            m_Danger.anchorMax = new Vector2(1f, 1f);
            m_Danger.offsetMin = Vector2.zero;
            m_Danger.offsetMax = Vector2.zero;
            Image danger = m_Danger.gameObject.AddComponent<Image>();
            danger.sprite = UIKit.Rounded;
            danger.type = Image.Type.Sliced;
            danger.color = UIKit.WithAlpha(UIKit.Bad, 0.45f);
            danger.raycastTarget = false;
            m_ShownSafe = -1f;

            m_Readout = UIKit.Label(panel, "", 22f, UIKit.TextLight, TextAlignmentOptions.TopLeft, FontStyles.Normal);
            m_Status = UIKit.Label(panel, "", 23f, UIKit.TextLight, TextAlignmentOptions.TopLeft, FontStyles.Bold);
        }

        /// <summary>
        /// Order matters: follow a swapped stage first so events and IsActive use it, then poll,
        /// then rebuild or restyle, and update the work panel last on every call.
        /// </summary>
        public void UpdateLive()
        {
            if (m_Director == null)
                return;

            KnifeState knife = m_Director.CurrentKnife;
            if (knife == null)
                return;

            RepairStage stage = m_Director.Repair;
            if (!ReferenceEquals(stage, m_Stage))
            {
                Resubscribe(stage);
                m_Dirty = true;
            }

            // Unscaled time keeps the poll running when the time scale is 0.
            m_SlowTimer -= Time.unscaledDeltaTime;
            if (m_SlowTimer <= 0f)
            {
                m_SlowTimer = 0.3f;
                // A structural change forces a full rebuild; otherwise only row texts are
                // refreshed, at most every 0.3 seconds.
                if (Signature(knife, m_Director.Profile, RepairModel.Tasks(knife)) != m_Signature)
                    m_Dirty = true;
                else
                    RefreshRowTexts(knife);
            }

            // A rebuild restyles every row itself, so the selection check is needed only when
            // nothing is dirty.
            if (m_Dirty)
            {
                RefreshTasks();
            }
            else
            {
                string selection = SelectionId();
                if (selection != m_ShownSelection)
                {
                    m_ShownSelection = selection;
                    RestyleRows(knife);
                }
            }

            UpdateWorkPanel(knife, stage);
        }

        private void UpdateWorkPanel(KnifeState knife, RepairStage stage)
        {
            if (m_Title == null)
                return;

            // No stage counts the same as no active task.
            RepairKind? kind = stage != null ? stage.ActiveKind : null;

            string title;
            if (kind.HasValue)
            {
                // ReplacePart with a set part formats the part name into the task label; without
                // an active kind the title reads "looking".
                if (kind.Value == RepairKind.ReplacePart && stage.ActivePart != KnifePartKind.None)
                    title = Loc.Format(CoreKeys.RepairTaskLabel(RepairKind.ReplacePart), new object[] { Loc.Get(CoreKeys.PartName(stage.ActivePart)) });
                else
                    title = Loc.Get(CoreKeys.RepairTaskLabel(kind.Value));
            }
            else
            {
                title = Loc.Get("ui.repair.looking");
            }
            SetText(m_Title, title);

            string howTo;
            // A hint key from the stage takes precedence over the generic hint for the task kind.
            if (stage != null && !string.IsNullOrEmpty(stage.HintKey))
                howTo = Loc.Get(stage.HintKey);
            else if (kind.HasValue)
                howTo = Loc.Get(CoreKeys.RepairTaskHint(kind.Value));
            else
                howTo = Loc.Get("ui.repair.pick");
            SetText(m_HowTo, howTo);

            // The force gauge is shown only for FreeMechanism, TightenRivets and StraightenTip.
            bool showGauge = kind.HasValue && (kind.Value == RepairKind.FreeMechanism || kind.Value == RepairKind.TightenRivets || kind.Value == RepairKind.StraightenTip);
            // SetActive is called only on change, here and below.
            if (m_GaugeRow.gameObject.activeSelf != showGauge)
                m_GaugeRow.gameObject.SetActive(showGauge);

            if (showGauge && stage != null)
            {
                // Both values are clamped to 0..1. The overlay's left edge sits at the safe
                // fraction, so safe 0.7 paints the right 30% red; safe at or above 0.999 hides it.
                // The 0.001 threshold avoids resetting anchors every frame.
                float force = Mathf.Clamp01(stage.Force01);
                float safe = Mathf.Clamp01(stage.SafeForce01);
                m_Force.Set(force);
                if (Mathf.Abs(safe - m_ShownSafe) > 0.001f)
                {
                    m_ShownSafe = safe;
                    m_Danger.anchorMin = new Vector2(safe, 0f);
                    m_Danger.gameObject.SetActive(safe < 0.999f);
                }
                // The fill turns red once force passes a shown limit: force 0.8 with safe 0.7 is
                // over, while force 1 with safe 1 is not.
                bool over = safe < 0.999f && force > safe;
                m_Force.Fill.color = over ? UIKit.Bad : UIKit.Good;
            }

            string readout = "";
            if (kind.HasValue && stage != null)
            {
                switch (kind.Value)
                {
                    case RepairKind.FreeMechanism:
                        readout = Loc.Format("ui.repair.read.open", new object[] { UIFormat.Percent01(RepairModel.Open01(knife)) })
                            + "   ·   " + Loc.Format("ui.repair.read.oil", new object[] { UIFormat.Percent01(knife.PivotOil) });
                        break;

                    case RepairKind.TightenRivets:
                        // The stage's rivet index is shown 1-based: index 2 of 5 rivets reads "3"
                        // of "5". A negative or out-of-range index shows the aim hint instead.
                        int rivet = stage.ActiveRivet;
                        int rivetCount = knife.RivetLooseness != null ? knife.RivetLooseness.Length : 0;
                        if (rivet >= 0 && rivet < rivetCount)
                            readout = Loc.Format("ui.repair.read.rivet", new object[] { (rivet + 1).ToString(), rivetCount.ToString(), UIFormat.Percent01(knife.RivetLooseness[rivet]) });
                        else
                            readout = Loc.Get("ui.repair.read.aimrivet");
                        break;

                    case RepairKind.StraightenTip:
                        if (knife.TipSnapped)
                        {
                            readout = Loc.Get("ui.repair.state.snapped");
                            break;
                        }
                        // Uses the stage's live bend rather than the knife model value shown in
                        // the task row. Within ±0.6 the tip counts as straight; otherwise the sign
                        // picks the side, so -1.2 reads 1.2 toward the right.
                        float bend = stage.TipBendDeg;
                        float tolerance = 0.6f;
                        if (Mathf.Abs(bend) <= tolerance)
                            readout = Loc.Get("ui.repair.read.tipstraight");
                        else
                            readout = Loc.Format("ui.repair.read.tip", new object[] { UIFormat.Dec(Mathf.Abs(bend), 1), Loc.Get(bend > 0f ? "ui.repair.side.left" : "ui.repair.side.right"), UIFormat.Dec(tolerance, 1) });
                        break;

                    case RepairKind.GlueCrack:
                        readout = Loc.Format("ui.repair.read.glue", new object[] { UIFormat.Percent01(knife.CrackGlued) });
                        break;

                    case RepairKind.ReplacePart:
                        readout = Loc.Format("ui.repair.read.seat", new object[] { UIFormat.Percent01(stage.PartSeating01) });
                        break;
                }
            }
            SetText(m_Readout, readout);
            // The readout is hidden when empty, which happens with no active task or a kind not
            // handled in the switch.
            bool hasReadout = readout.Length > 0;
            if (m_Readout.gameObject.activeSelf != hasReadout)
                m_Readout.gameObject.SetActive(hasReadout);

            // With no status key the old text is kept but hidden; color is set only when it
            // differs.
            string statusKey = stage != null ? stage.StatusKey : null;
            bool hasStatus = !string.IsNullOrEmpty(statusKey);
            if (hasStatus)
            {
                SetText(m_Status, Loc.Get(statusKey));
                Color statusColor = IsBadStatus(statusKey) ? UIKit.ToastWarn : UIKit.Good;
                if (m_Status.color != statusColor)
                    m_Status.color = statusColor;
            }
            if (m_Status.gameObject.activeSelf != hasStatus)
                m_Status.gameObject.SetActive(hasStatus);
        }

        /// <summary>
        /// The listed keys are shown in warning color; any other status key is shown in the good
        /// color.
        /// </summary>
        private static bool IsBadStatus(string key)
        {
            return key == "repair.msg.forced"
                || key == "repair.msg.snapped"
                || key == "repair.msg.chipped"
                || key == "repair.msg.cracked"
                || key == "repair.msg.overshot"
                || key == "repair.msg.needhammer"
                || key == "repair.msg.needoil"
                || key == "repair.msg.needfile"
                || key == "repair.msg.needkit"
                || key == "repair.msg.needbutton";
        }

        /// <summary>
        /// Tolerates a null label and skips assigning identical text.
        /// </summary>
        private static void SetText(TMP_Text t, string s)
        {
            if (t != null && t.text != s)
                t.text = s;
        }
    }
}
