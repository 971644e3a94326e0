/*
 * Row and filter types for test listings. The static import of Util brings AutoType into scope so
 * that Automation can default from it.
 */
using static Backend.Helpers.Util;

namespace Backend.Models.TestDTO;


public class TestList
{
    public string Id { get; set; } = "0";

    public string? Type { get; set; }

    /// <summary>
    /// AutoType.Y.ToString() yields the member name "Y", so the default matches the literal Y/N
    /// flags.
    /// </summary>
    public string Automation { get; set; } = AutoType.Y.ToString();

    public string? BizType { get; set; }

    public string? BizDetail { get; set; }

    public string? ScnId { get; set; }

    public string? ScnName { get; set; }

    public string? TestCase { get; set; }

    public string? Comment { get; set; }

    public string AsIsCnt { get; set; } = "0";

    public string TargetCnt { get;set; } = "0";

    public string TargetRate { get; set; } = "0";

    public string? Priority { get; set; }

    public string SstTargetTps { get;set; } = "0";

    public string CtTargetTps { get;set; } = "0";

    public string StTargetTps { get;set; } = "0";

    public string EtTargetTps { get;set; } = "0";

    public string RbCount { get; set; } = "0";
}

public class TestSearchCriteria
{
    public string? Type { get; set; }

    public string? Automation { get; set; }

    public string? UseType { get; set; }

    public string? SstOnly { get; set; }

    /// <summary>
    /// The sort key defaults to the literal "TEST_ID", and every other filter starts null.
    /// </summary>
    public string OrderBy { get; set; } = "TEST_ID";
}
