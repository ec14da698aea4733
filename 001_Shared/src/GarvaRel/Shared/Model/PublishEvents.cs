/*
 * Publish event built from an alert template and kept as an event with status.
 */
using SQLite;
using System;
using GarvaRel.Shared.Model.Iws;

namespace GarvaRel.Shared.Model
{
    public class PublishEvent : EventWithStatus
    {
        [Ignore]
        public override EventType Type => EventType.Publish;

		/// <summary>
		/// Answers false to the base class's remove-on-cancel check.
		/// </summary>
		public override bool ShouldRemoveOnCancel => false;

        public string Title { get; set; }
        public string Body { get; set; }
        public string AlertType { get; set; }
        public string Severity { get; set; }
        public string Url { get; set; }
        public string AlertId { get; set; }
        public string Auid { get; set; }

        public PublishEvent() { }

        /// <summary>
        /// Copies title, body, URL, type and severity from the template; AlertId and Auid stay null
        /// here.
        /// </summary>
        public PublishEvent(int organizationId, AlertTemplate alertTemplate) : base(organizationId)
        {
            Title = alertTemplate.Title;
            Body = alertTemplate.Body;
            Url = alertTemplate.Url;
            AlertType = alertTemplate.Type;
            Severity = alertTemplate.Severity;
        }
    }
}
