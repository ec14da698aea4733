/*
 * Checks the FAQ view model: its navigation title and nine numbered items, whose questions and
 * answers come from the default FAQ texts, with the brand's texts filling the entries the defaults
 * lack.
 */
using System.Linq;
using GarvaRel.Shared.ViewModel;
using Xunit;

namespace GarvaRel.Tests
{
    public class FaqTests
    {
        [Fact]
        public void FaqReadsTheQuestionsInOrderAndFillsGapsFromTheBrandsTexts()
        {
            App.Start();
            var faq = new FaqViewModel();

            Assert.Equal(Res.strings.faqs, faq.FaqNavigationTitle);
            // Numbers run from 1 to 9 in order, so item n sits at index n - 1.
            Assert.Equal(Enumerable.Range(1, 9), faq.faqItems.Select(item => item.Number));
            Assert.Equal(Res.faqs.faq_question_1, faq.faqItems[0].Question);
            Assert.Equal(Res.faqs.faq_answer_1, faq.faqItems[0].Answer);
            // Answers 6 and 7 and all of question 9 are only in Res.BB_GarvaRel.faqs.
            Assert.Equal(Res.faqs.faq_question_6, faq.faqItems[5].Question);
            Assert.Equal(Res.BB_GarvaRel.faqs.faq_answer_6, faq.faqItems[5].Answer);
            Assert.Equal(Res.BB_GarvaRel.faqs.faq_answer_7, faq.faqItems[6].Answer);
            Assert.Equal(Res.BB_GarvaRel.faqs.faq_question_9, faq.faqItems[8].Question);
            Assert.Equal(Res.BB_GarvaRel.faqs.faq_answer_9, faq.faqItems[8].Answer);
        }
    }
}
