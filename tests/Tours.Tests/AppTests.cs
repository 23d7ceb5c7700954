/*
 * Loads the English texts, then checks that every value of R has a text whose {0} and {1}
 * placeholders match the _f or _f2 ending of its name.
 */
using System;
using System.Linq;
using Domain.Entities;
using Xunit;

namespace Tours.Tests
{
    public class AppTests
    {
        [Fact]
        public void EnglishGivesEveryTextKeyItsText()
        {
            Localization.Init();
            Localization.Load("en");

            foreach (var key in Enum.GetValues(typeof(R)).Cast<R>())
            {
                var text = Localization.Get(key);
                Assert.False(text.StartsWith("%"), $"{key} has no text");
                // A name ending _f2 must contain {0} and {1}; one ending _f must contain {0} but
                // not {1}; any other name must contain neither.
                var arguments = key.ToString().EndsWith("_f2") ? 2 : key.ToString().EndsWith("_f") ? 1 : 0;
                for (var i = 0; i < 2; i++) Assert.Equal(i < arguments, text.Contains("{" + i + "}"));
            }
        }
    }
}
