/*
 * Exposes a list cell's view of an alert: read, reply and end state, attachment and map flags,
 * title and reply text, and personnel accountability details. It also builds a live status badge.
 * The alert is held in a field that UpdateEvent can swap, and every property reads that field on
 * each access, so values follow the latest alert. The nested badge class reads this view model to
 * decide which reply glyph and separator to show.
 */
using System;

using GarvaRel.Shared.Model;
using GarvaRel.Shared.Model.Ssa;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.ViewModel.CellsViewModel
{
    public class AlertCellViewModel : BaseCellViewModel
    {
        /// <summary>
        /// Replaced by UpdateEvent. The base class keeps the alert given to the constructor, so
        /// FromName keeps reading that original alert.
        /// </summary>
        private Alert alert;

        public AlertCellViewModel(Alert alert) : base(alert)
        {
            UpdateEvent(alert);
        }

        public void UpdateEvent(Alert al)
        {
            alert = al;
        }

        /// <summary>
        /// Read state is not stored on the alert; it is asked of the shared Events collection each
        /// time.
        /// </summary>
        public bool IsRead => OrganizationConnection.Instance.Events.IsRead(alert);

        public bool HasReplied => alert.HasReplied;

        public bool HasEnded => alert.HasEnded;

        /// <summary>
        /// The SSA-object case counts as a map only when there is no alert attachment. For example,
        /// SSA objects plus two attachments with HasMap false gives false.
        /// </summary>
        public bool HasMap => alert.HasMap || (alert.HasSsaObjects && !HasAlertAttachment);

        /// <summary>
        /// Differs from HasAlertAttachment only in the SsaHelper check. Both fall back to a
        /// non-empty AlertAttachments list.
        /// </summary>
        public bool HasMediaAttachment
        {
            get
            {
                if (SsaHelper.HasMediaAttachment(alert))
                {
                    return true;
                }
                if ((alert.AlertAttachments != null) && (alert.AlertAttachments.Count > 0))
                {
                    return true;
                }
                return false;
            }
        }
        public bool HasAlertAttachment
        {
            get
            {
                if (SsaHelper.HasAlertAttachment(alert))
                {
                    return true;
                }
                if ((alert.AlertAttachments != null) && (alert.AlertAttachments.Count > 0))
                {
                    return true;
                }
                return false;
            }
        }

        public string EventTitle => alert.Title.Trim();

        public AlertPriority? Priority => alert.Priority;

        /// <summary>
        /// Wraps the selected response in double quotes, so a response of Yes becomes "Yes" with
        /// the quotes included.
        /// </summary>
        public string MyReplyText => $"\"{alert.SelectedResponseString}\"";

        /// <summary>
        /// A new badge is built on every access, and it reads this view model live rather than
        /// taking a snapshot.
        /// </summary>
        public LiveStatusBadgeInfo LiveStatusBadge => new LiveStatusBadgeInfo(this);

        public string MeText => Res.strings.me;

        public bool EnableReplay => alert.HasReplied || alert.HasEnded;

        public bool IsPersonnelAccountability
        {
            get
            {
                if (alert.Type == EventType.PersonnelAccountabilityEvent)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The &amp;&amp; makes sure Target is only read after the type check passes. The
        /// comparison lowercases Target, so "OPR" and "opr" both match.
        /// </summary>
        public bool IsPersonnelAccountabilityOfficer
        {
            get
            {
                PersonnelAccountabilityEvent PAevent = (alert as PersonnelAccountabilityEvent);
                if(IsPersonnelAccountability && PAevent.PersonnelAccountabilityInfo.Target.ToLower().Equals("opr"))
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Returns an empty string for other event types, so callers can call ToLower and Trim
        /// without a null check.
        /// </summary>
        public string PaAlertType
        {
            get
            {
                if(alert.Type == EventType.PersonnelAccountabilityEvent)
                {
                    return (alert as PersonnelAccountabilityEvent).PersonnelAccountabilityInfo.Type;
                }
                return "";
            }
        }
        /// <summary>
        /// Returns -1 for non-accountability events and for officers. When Reminders is null it
        /// returns 1; otherwise it returns the reminder count.
        /// </summary>
        public int PersonnelAccountabilityRemindersCount
        {
            get
            {
                if(IsPersonnelAccountability && !IsPersonnelAccountabilityOfficer)
                {
                PersonnelAccountabilityEvent PAevent = (alert as PersonnelAccountabilityEvent);
                    if(PAevent.Reminders != null)
                    {
                        return PAevent.Reminders.Count;
                    }
                    else
                    {
                        return 1;
                    }
                }
                else return -1;
            }
        }

        /// <summary>
        /// ReplyIndicator and Separator use the same branching, so the "|" separator appears
        /// exactly when a reply glyph is shown. One example is an unreplied alert, which gets the
        /// black sign plus "|". Another is a "close" accountability event, which gets neither.
        /// </summary>
        public class LiveStatusBadgeInfo
        {
            public const string SeparatorString = "|";
            public const char ReplyHollowSign = '\ue901';
            public const char ReplyBlackSign = '\ue900';

            AlertCellViewModel viewModel;

            public string Status => Res.strings.live_status;
            /// <summary>
            /// For accountability events: a type of "close" (matched after trimming and
            /// lowercasing, so " Close " counts) shows nothing; a reply from an officer shows
            /// nothing; a reply from a non-officer shows the hollow sign; no reply shows the black
            /// sign. Other events show the black sign only when there is no reply.
            /// </summary>
            public string ReplyIndicator
            {
                get
                {
                    if(viewModel.IsPersonnelAccountability)
                    {
                        if (viewModel.PaAlertType.ToLower().Trim().Equals("close"))
                        {
                            return string.Empty;
                        }
                        else if(viewModel.HasReplied)
                        {
                            if (viewModel.IsPersonnelAccountabilityOfficer)
                            {
                                return string.Empty;
                            }
                            else
                            {
                                return ReplyHollowSign.ToString();
                            }
                        }
                        else
                        {
                            return ReplyBlackSign.ToString();
                        }
                    }
                    if (!viewModel.HasReplied)
                    {
                        return ReplyBlackSign.ToString();
                    }
                    return string.Empty;
                }
            }
            /// <summary>
            /// An unreplied accountability event that is not "close" skips the inner branches and
            /// reaches the shared unreplied check below, which returns "|".
            /// </summary>
            public string Separator
            {
                get
                {
                    string str = string.Empty;
                    if (viewModel.IsPersonnelAccountability)
                    {
                        if (viewModel.PaAlertType.ToLower().Trim().Equals("close"))
                        {
                            return str;
                        }
                        else if (viewModel.HasReplied)
                        {
                            if (viewModel.IsPersonnelAccountabilityOfficer)
                            {
                                return str;
                            }
                            else
                            {
                                return (str += SeparatorString);
                            }
                        }
                    }
                    if (!viewModel.HasReplied)
                    {
                        return (str += SeparatorString);
                    }
                    return str;
                }
            }
            public LiveStatusBadgeInfo(AlertCellViewModel vModel)
            {
                viewModel = vModel;
            }
        }
    }
}
