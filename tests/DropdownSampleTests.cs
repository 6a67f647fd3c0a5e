/*
 * Runs the Dropdown Sample scene: submitting with nothing chosen shows an error, and once both
 * dropdowns are set the text lists the two chosen values.
 */
using Xunit;

public class DropdownSampleTests : GameTest
{
    [Fact]
    public void ShowsTheSelectedValuesOrAskForASelection()
    {
        Start("Dropdown Sample");
        Do("click SubmitButton");
        Assert.Equal("Error: Please make a selection", Text("DropdownSampleText"));

        Do("set DropdownWithoutPlaceholder 2", "set DropdownWithPlaceholder 1", "click SubmitButton");
        Assert.Equal("Selected values:\n2 - 1", Text("DropdownSampleText"));
    }
}
