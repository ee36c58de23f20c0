using System;
using System.IO;
using Reptile;
using Rewired;
using UnityEngine;
using Xunit;

namespace Reptile.Tests
{
    public class TextFormatterTests : IDisposable
    {
        private readonly GameSession game = new GameSession();

        public void Dispose()
        {
            game.Dispose();
        }

        [Fact]
        public void TheLocalizerReplacesDelimitedTagsAndInsertsTexts()
        {
            string fods = Path.Combine(game.CopyStreamingAssets(), "Localization", "English.fods");
            string row = "<table:table-row><table:table-cell office:value-type=\"string\"><text:p>BT_CANCEL</text:p>";
            File.WriteAllText(fods, File.ReadAllText(fods).Replace(row,
                "<table:table-row><table:table-cell office:value-type=\"string\"><text:p>TEST_FORMAT</text:p></table:table-cell>"
                + "<table:table-cell office:value-type=\"string\"><text:p>{*} got &lt;*&gt; (plain) [NoSuchAction] {*}|x|</text:p></table:table-cell></table:table-row>" + row));
            game.Boot();
            // A key press makes the keyboard the player's current controller, whose bindings the glyphs show.
            ReInput.controllers.Keyboard.Press(KeyCode.F12);
            game.Host.Step(2);

            string text = Core.Instance.Localizer.GetUserInterfaceText("TEST_FORMAT", "Red", "10");
            // Texts go in by match order; a marker left without a text stays; an action without a binding keeps its name.
            Assert.Equal("<b>Red</b> got <color=\"yellow\">10</color> plain NoSuchAction <b>*</b>|x|", text);
            Assert.Equal("<b>*</b> got <color=\"yellow\">*</color> plain NoSuchAction <b>*</b>|x|", Core.Instance.Localizer.GetUserInterfaceText("TEST_FORMAT"));
        }
    }
}
