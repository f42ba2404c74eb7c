/*
 * Lists the server functions the client can address by name, from login and registration through
 * scores, codes and lucky numbers. The members take the implicit values 0 upward in order, so
 * inserting or reordering members changes their numbers.
 */
namespace SolneRo
{
    public enum FunctionAddress
    {
        login,
        registration,
        changePassword,
        advertisement,
        softad,
        version,
        mainFrom,
        historyTicket,
        historyPlan,
        chart,
        memberTime,
        rechargeCode,
        buyRechangeCode,
        returnIntegral,
        maxCoupling,
        getUserSign,
        signScore,
        scoreExDate,
        scoreExplain,
        selectScoreEx,
        amountExDate,
        amountExplain,
        selectAccountEx,
        giveScore,
        checktokens,
        luckyNum,
        luckyExScore,
        numScoreLucky
    }
}
