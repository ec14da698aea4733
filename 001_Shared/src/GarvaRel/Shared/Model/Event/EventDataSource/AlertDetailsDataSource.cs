/*
 * Builds the ordered detail rows for an alert or personnel-accountability event, along with the
 * media, attachment and SSA object lists that callers read next to those rows. The constructor
 * does all the work. It takes the SSA objects from the alert, then appends header, category, body,
 * reply, button, media, map and more-info rows as the alert's flags allow. Next it adds attachment
 * rows from either the alert-attachment SSA objects or the alert's own attachments, never both. It
 * finishes with rows for ad-hoc, circle and shape objects. The action and delegate properties are
 * only stored here and are never invoked.
 */
using GarvaRel.Shared.Model.Collaboration;
using GarvaRel.Shared.Model.Ssa;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;
using GarvaRel.Shared.ViewModel.CellsViewModel;
using Res;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarvaRel.Shared.Model.Event.EventDataSource
{
	public class AlertDetailsDataSource : EventBaseDataSource
	{
		public delegate void OpenUrl(String urlString);

		public Action<int> MapDisclosureAction { get; set; }
		public Action<int> SsaMapDisclosureAction { get; set; }
		public OpenUrl UrlDisclosureAction { get; set; }
		public Action<SsaObject> OpenSsaDetails { get; set; }
		public Action<string> OpenPdfFile { get; set; }

		/// <summary>
		/// Set once in the constructor and read by every later row-building step; may be null.
		/// </summary>
		public List<SsaObject> SsaList { get; private set; }
		/// <summary>
		/// ConfigureMedia fills this list, ConfigureAlertAttachmentFromSSA replaces it with the
		/// sorted attachments, and ConfigureAlertAttachment sets it to null, so its final value
		/// depends on which path the constructor takes.
		/// </summary>
		public List<SsaAttachment> MediaList { get; private set; }
		/// <summary>
		/// Filled only by ConfigureAlertAttachment and set to null on the SSA attachment path, so
		/// at most one of AttachmentList and MediaList is non-null when the constructor ends.
		/// </summary>
		public List<AlertAttachmentFile> AttachmentList { get; private set; }

		/// <summary>
		/// The constructor requires ev to be an Alert, because it reads alert members without a
		/// null check.
		/// </summary>
		private readonly Alert alert;

		public AlertDetailsDataSource(IEvent ev, bool isAPIAvailable)
		{
			alert = ev as Alert;
			this.BaseEvent = ev;

			SsaList = SsaHelper.GetSsaFromAlert(alert);

			//This is the first row of any alert event.
			this.Rows.Add(new HeaderCellViewModel(this.BaseEvent));

			if (alert.Category != null)
			{
				this.Rows.Add(new CategoryCellViewModel() { DescriptorEvent = this.BaseEvent });
			}

			if (!String.IsNullOrEmpty(alert.Body))
			{
				this.Rows.Add(new OneLinerCellViewModel() { DescriptorEvent = ev });
			}

			if (alert.HasReplied)
			{
				this.Rows.Add(new EventReplyCellViewModel() { DescriptorEvent = this.BaseEvent });
			}

			// The button row needs the API to be available and a personnel-accountability event
			// whose Target equals "opr" in any letter case. Target must be non-null because it is
			// lowercased first. The same test below hides the more-info row, so an opr event
			// without the API gets neither row.
			if (isAPIAvailable && (alert is PersonnelAccountabilityEvent) && ((ev as PersonnelAccountabilityEvent).PersonnelAccountabilityInfo.Target.ToLower().Equals("opr")))
			{
				this.Rows.Add(new EventButtonCellViewModel() { DescriptorEvent = this.BaseEvent });
			}


			if (SsaList != null)
			{
				// This step runs only if some non-alert-attachment object has an attachment. Once
				// it runs, ConfigureMedia gathers media from every object with an attachment,
				// including alert-attachment objects.
				if (SsaList.Any(obj => SsaHelper.ObjectHasAttachment(obj) && !(obj.Type == SsaObjectType.AlertAttachment)))
				{
					ConfigureMedia();
				}
			}

			if (alert.HasMap || (this.SsaList != null && this.SsaList.Any(obj => obj.GeoObject != null)))
			{
				this.Rows.Add(new DisclosureCellViewModel() { DisclosureType = DisclosureCellViewModel.DisclosureRowType.Map, DescriptorEvent = this.BaseEvent });
			}

			if (alert.HasAdditionalInfo)
			{
				bool shouldShownMoreInfonCell = true;
				if (alert is PersonnelAccountabilityEvent && ((ev as PersonnelAccountabilityEvent).PersonnelAccountabilityInfo.Target.ToLower().Equals("opr")))
				{
					shouldShownMoreInfonCell = false;
				}


				if (shouldShownMoreInfonCell)
				{
					this.Rows.Add(new DisclosureCellViewModel() { DisclosureType = DisclosureCellViewModel.DisclosureRowType.Url, DescriptorEvent = this.BaseEvent });

				}

			}

			// Alert-attachment SSA objects take precedence: their rows are built and the
			// constructor returns early, so alert.AlertAttachments is ignored in that case; the
			// SSA object rows are still added before returning.
			if (SsaList != null)
			{
				if (SsaList.Any(obj => SsaHelper.ObjectHasAttachment(obj) && obj.Type == SsaObjectType.AlertAttachment))
				{
					ConfigureAlertAttachmentFromSSA();
					ConfigureSsaObjectsCells();
					return;
				}
			}

			if (alert.AlertAttachments != null && alert.AlertAttachments.Count > 0)
			{
				ConfigureAlertAttachment();
			}



			ConfigureSsaObjectsCells();



		}

		/// <summary>
		/// Appends one image row that holds all collected SSA media, then one PDF disclosure row
		/// per PDF attachment, all placed after the rows built so far.
		/// </summary>
		private void ConfigureMedia()
		{
			if (this.SsaList != null)
			{
				MediaList = new List<SsaAttachment>();
				var pdfAttachmentList = new List<SsaAttachment>();

				foreach (var obj in this.SsaList)
				{
					//Add media only if ssaObj has attachment.
					if (SsaHelper.ObjectHasAttachment(obj))
					{
						var m = SsaHelper.GetAllMedia(obj);
						if (m != null)
						{
							MediaList.AddRange(m);
						}
						pdfAttachmentList.AddRange(SsaHelper.GetPDFAttachments(obj));
					}
				}

				if (MediaList != null && MediaList.Count > 0)
				{
					this.Rows.Add(new ImagesCellViewModel() { Attachments = MediaList, DescriptorEvent = this.BaseEvent });
				}



				if (pdfAttachmentList != null)
				{
					for (int i = 0; i < pdfAttachmentList.Count; i++)
					{
						Rows.Add(new DisclosureCellViewModel() { DisclosureType = DisclosureCellViewModel.DisclosureRowType.Pdf, PdfFile = pdfAttachmentList[i], DescriptorEvent = this.BaseEvent });
					}
				}
			}
		}

		/// <summary>
		/// Ad-hoc and circle objects get two-line rows and shape objects get disclosure rows; any
		/// other type, alert attachments included, adds nothing.
		/// </summary>
		private void ConfigureSsaObjectsCells()
		{
			if (this.alert.SsaObjects != null)
			{
				foreach (var ssaObj in this.SsaList)
				{
					switch (ssaObj.Type)
					{
						case SsaObjectType.AdHoc:
						case SsaObjectType.Circle:
							this.Rows.Add(new TwoLinerCellViewModel() { SsaObj = ssaObj, DescriptorEvent = this.BaseEvent });
							break;
						case SsaObjectType.Shape:
							this.Rows.Add(new DisclosureCellViewModel() { DisclosureType = DisclosureCellViewModel.DisclosureRowType.Shape, SsaObj = ssaObj, DescriptorEvent = this.BaseEvent });
							break;
					}
				}
			}
		}

		/// <summary>
		/// Keeps the alert attachments whose type resolves to something other than MediaType.Other.
		/// It then adds a count subtitle, followed by one row per kept attachment in type order.
		/// </summary>
		private void ConfigureAlertAttachment()
		{
			var attachmentList = alert.AlertAttachments
				.Where(a => (MediaTypeExtensions.ToMediaType(a.MainMimeType, a.MainFileName)) != MediaType.Other).ToList();

			if (attachmentList != null)
			{
				// This discards any list ConfigureMedia built earlier, even when no attachment
				// passes the filter.
				MediaList = null;
				AttachmentList = new List<AlertAttachmentFile>();
				var otherAttachmentList = new List<AlertAttachmentFile>();

				if (attachmentList.Count > 0)
				{
					string subTitle = $"{string.Format(strings.attachments_count, attachmentList.Count)}";
					Rows.Add(new SubTitleViewModel() { SubTitle = subTitle, DescriptorEvent = this.BaseEvent });

					// OrderByDescending on a bool puts true first, so the chain groups photos,
					// videos, audio, PDF, documents, Excel, text, XML, HTML and then KML. LINQ
					// ordering is stable, so items of one type keep their original order. For
					// example, [Pdf, Photo, Video] becomes [Photo, Video, Pdf].
					List<AlertAttachmentFile> sortedAttachmentList = attachmentList.OrderByDescending(type => MediaTypeExtensions.ToMediaType(type.MainMimeType, type.MainFileName) == MediaType.Photo)
						.ThenByDescending(type => MediaTypeExtensions.ToMediaType(type.MainMimeType, type.MainFileName) == MediaType.Video)
						.ThenByDescending(type => MediaTypeExtensions.ToMediaType(type.MainMimeType, type.MainFileName) == MediaType.Audio)
						.ThenByDescending(type => MediaTypeExtensions.ToMediaType(type.MainMimeType, type.MainFileName) == MediaType.Pdf)
						.ThenByDescending(type => MediaTypeExtensions.ToMediaType(type.MainMimeType, type.MainFileName) == MediaType.Document)
						.ThenByDescending(type => MediaTypeExtensions.ToMediaType(type.MainMimeType, type.MainFileName) == MediaType.Excel)
						.ThenByDescending(type => MediaTypeExtensions.ToMediaType(type.MainMimeType, type.MainFileName) == MediaType.Text)
						.ThenByDescending(type => MediaTypeExtensions.ToMediaType(type.MainMimeType, type.MainFileName) == MediaType.Xml)
						.ThenByDescending(type => MediaTypeExtensions.ToMediaType(type.MainMimeType, type.MainFileName) == MediaType.Html)
						.ThenByDescending(type => MediaTypeExtensions.ToMediaType(type.MainMimeType, type.MainFileName) == MediaType.Kml).ToList();

					otherAttachmentList.AddRange(sortedAttachmentList);

					AttachmentList.Clear();
					AttachmentList = otherAttachmentList;

					// Position counts attachment rows only, starting at 0, so the third attachment
					// gets 2 no matter how many rows come before it.
					int attachmentCellPosition = 0;
					foreach (var attachment in otherAttachmentList)
					{
						{
							Rows.Add(new AlertAttachmentViewModel()
							{
								AttachmentFromSSA = null,
								AttachmentFromAlert = attachment,
								Position = attachmentCellPosition,
								DescriptorEvent = this.BaseEvent
							});

							attachmentCellPosition += 1;
						}
					}
				}
			}
		}

		/// <summary>
		/// Collects the media of every SSA object that has an attachment, sorting each object's
		/// media separately. Order is therefore by type within an object while objects keep SsaList
		/// order. For example, object A [Video] and object B [Photo] give [Video, Photo].
		/// </summary>
		private void ConfigureAlertAttachmentFromSSA()
		{
			if (SsaList != null)
			{
				AttachmentList = null;

				// This replaces whatever ConfigureMedia stored. The list ends up holding the
				// sorted attachments, or stays empty when none are found.
				MediaList = new List<SsaAttachment>();
				var otherAttachmentList = new List<SsaAttachment>();

				foreach (var obj in this.SsaList)
				{
					//Add media only if ssaObj has attachment.
					if (SsaHelper.ObjectHasAttachment(obj))
					{
						// Types missing from this chain, such as Xml, Html and Kml, match no key
						// and sort after Other.
						var attachments = SsaHelper.GetAllMedia(obj).OrderByDescending(type =>
					type.MimeType.ToMediaType() == MediaType.Photo)
					.ThenByDescending(type => type.MimeType.ToMediaType() == MediaType.Video)
					.ThenByDescending(type => type.MimeType.ToMediaType() == MediaType.Audio)
					.ThenByDescending(type => type.MimeType.ToMediaType() == MediaType.Pdf)
					.ThenByDescending(type => type.MimeType.ToMediaType() == MediaType.Document)
					.ThenByDescending(type => type.MimeType.ToMediaType() == MediaType.Excel)
					.ThenByDescending(type => type.MimeType.ToMediaType() == MediaType.Text)
					.ThenByDescending(type => type.MimeType.ToMediaType() == MediaType.Other).ToList();

						if (attachments != null)
						{
							otherAttachmentList.AddRange(attachments);
						}
					}
				}

				if (otherAttachmentList != null && otherAttachmentList.Count > 0)
				{
					var subTitle = string.Format(strings.attachments_count, otherAttachmentList.Count);
					this.Rows.Add(new SubTitleViewModel() { SubTitle = subTitle, DescriptorEvent = this.BaseEvent });

					MediaList.Clear();
					MediaList = otherAttachmentList;

					int attachmentCellPosition = 0;
					foreach (var attachment in otherAttachmentList)
					{
						{
							this.Rows.Add(new AlertAttachmentViewModel()
							{
								AttachmentFromSSA = attachment,
								AttachmentFromAlert = null,
								Position = attachmentCellPosition,
								DescriptorEvent = this.BaseEvent
							});

							attachmentCellPosition += 1;
						}
					}
				}
			}
		}


	}
}
