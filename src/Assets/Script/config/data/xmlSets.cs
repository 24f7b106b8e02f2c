/*
 * Numbers the module configuration kinds from 0; Max equals 10, the count of kinds before it.
 */
using PRIBETRO;
using PRIBETRO.DraviRia;
namespace xmlSets
{
    public enum IMConfigType
    {
        Video = 0,
        Exam = 1,
        KnowCodes = 2,
        NumbersMemory = 3,
        PokerMemory = 4,
        PIMemory=5,
        PhoneNumber=6,
        ClassicsMemory=7,
        HtmlView=8,
        PositionMemory=9,
        Max
    }
   
}
