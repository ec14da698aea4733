/*
 * Builds the FAQ list by reading numbered question and answer resource strings until the first
 * question that is missing.
 */
using System.Collections.Generic;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.ViewModel
{
    public class FaqViewModel
    {

        public string FaqNavigationTitle => Res.strings.faqs;

        public List<FaqItem> faqItems { get; set; }

        public FaqViewModel()
        {
            faqItems = new List<FaqItem>();
            string strQuestion = string.Empty;
            int i = 1;
            // Numbering starts at 1 and stops at the first gap. If question 3 is missing, items 1
            // and 2 are kept even when later keys exist.
            while ((strQuestion = GetFAQSResourceString(i, FAQType.FAQ_QUESTION)) != null)
            {
                faqItems.Add(new FaqItem
                {
                    Number = i,
                    Question = strQuestion,
                    Answer = GetFAQSResourceString(i, FAQType.FAQ_ANSWER)
                });
                i++;
            }
        }

        /// <summary>
        /// Keys look like faq_question_N or faq_answer_N. The localized resource for the current
        /// culture is tried first, and only a null or empty result falls through to the FAQs
        /// dictionary.
        /// </summary>
        string GetFAQSResourceString(int pos, FAQType fAQType)
        {
            string resourceString = null;
            string resourceKey = "faq_question_";
            if (fAQType == FAQType.FAQ_ANSWER)
                resourceKey = "faq_answer_";

            resourceKey += pos;

            resourceString = Res.faqs.ResourceManager.GetString(resourceKey, DiContainer.Default.Resolve<ILocalize>().CurrentCulture);
            if (string.IsNullOrEmpty(resourceString))
            {
                if (global::Shared.Utils.ResourceManager.FAQs.ContainsKey(resourceKey))
                    resourceString = global::Shared.Utils.ResourceManager.FAQs[resourceKey];
            }

            return resourceString;
        }
    }
}
