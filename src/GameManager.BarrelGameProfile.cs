using UnityEngine;
using System;

public partial class GameManager : MonoBehaviour
{
    /// <summary>
    /// Thin facade over the stored profile ffo. The setters forward values with no range, null or
    /// sign check, so callers must keep counters and timers within whatever limits they need.
    /// </summary>
    internal void SetPlayerFileName(string fileName)
    {
        this.ffo.jfm(fileName);
    }
    internal int GetMaxTunnels()
    {
        return this.ffo.jhf();
    }
    internal void SetMaxTunnels(int value)
    {
        // This is the only setter here that does more than store. It writes the new limit first,
        // then calls fui(false), so fui sees the updated value.
        this.ffo.jhg(value);
        // Keep this after the write. Calling it first would let it act on the previous maximum.
        this.fui(false);
    }
    internal string GetPlayerFileName()
    {
        return this.ffo.jfd();
    }
    internal int GetCurrentPlayerDataVersion()
    {
        // Read from the manager's own field, not from ffo, so it does not change when a different
        // profile file is selected.
        return this.fgd;
    }
    internal bool IsCurrentPlayerFile(string fileName)
    {
        // Ordinal, case-sensitive comparison. Two null names compare equal, and "Save" differs
        // from "save".
        return this.GetPlayerFileName() == fileName;
    }
    internal string GetPlayerFilePath()
    {
        return this.ffo.jff();
    }
    internal int GetMaxBombs()
    {
        return this.ffo.jhj();
    }
    internal void SetMaxBombs(int value)
    {
        this.ffo.jhk(value);
    }
    internal int GetBarrels()
    {
        return this.ffo.jhl();
    }
    internal void SetBarrels(int value)
    {
        this.ffo.jhm(value);
    }
    internal DateTime GetLastServerTime()
    {
        return this.ffo.jhn();
    }
    internal void SetLastServerTime(DateTime value)
    {
        this.ffo.jho(value);
    }
    internal float GetTimeShift()
    {
        return this.ffo.jhp();
    }
    internal void SetTimeShift(float value)
    {
        this.ffo.jhq(value);
    }
    internal DateTime GetTimeShiftPauseBegin()
    {
        return this.ffo.jhr();
    }
    internal void SetTimeShiftPauseBegin(DateTime value)
    {
        this.ffo.jhs(value);
    }
    internal float GetTimeShiftPauseTotal()
    {
        return this.ffo.jht();
    }
    internal void SetTimeShiftPauseTotal(float value)
    {
        this.ffo.jhu(value);
    }
    internal DateTime GetRefillBegin()
    {
        return this.ffo.jhv();
    }
    internal void SetRefillBegin(DateTime value)
    {
        this.ffo.jhw(value);
    }
    internal DateTime GetRefillLast()
    {
        return this.ffo.jhz();
    }
    internal void SetRefillLast(DateTime value)
    {
        this.ffo.jia(value);
    }
    internal float GetRefillPauseTotal()
    {
        return this.ffo.jib();
    }
    internal void SetRefillPauseTotal(float value)
    {
        this.ffo.jic(value);
    }
    internal DateTime GetCurrentShieldBegin()
    {
        return this.ffo.jid();
    }
    internal void SetCurrentShieldBegin(DateTime value)
    {
        this.ffo.jie(value);
    }
    internal float GetCurrentShieldPauseTotal()
    {
        return this.ffo.jif();
    }
    /// <summary>
    /// Only an additive form exists for the shield pause total. Each pause adds its length, e.g.
    /// 2.5 stored plus 1.0 gives 3.5. A negative amount lowers the total and nothing clamps it at
    /// zero.
    /// </summary>
    internal void AddCurrentShieldPauseTotal(float amount)
    {
        // The read and the write are separate steps on the same profile. Two concurrent calls
        // could each read 2.5, and one addition would then be lost.
        PlayerData playerData = this.ffo;
        playerData.jig(playerData.jif() + amount);
    }
    internal DateTime GetBlackoutBegin()
    {
        return this.ffo.jih();
    }
    internal void SetBlackoutBegin(DateTime value)
    {
        this.ffo.jii(value);
    }
    internal float GetBlackoutPauseTotal()
    {
        return this.ffo.jij();
    }
    internal void SetBlackoutPauseTotal(float value)
    {
        this.ffo.jik(value);
    }
    internal DateTime GetTodayBegin()
    {
        return this.ffo.jil();
    }
    internal void SetTodayBegin(DateTime value)
    {
        this.ffo.jim(value);
    }
    /// <summary>
    /// Held as a float while the barrel count above is an int, so fractional availability is kept
    /// between reads.
    /// </summary>
    internal float GetAvailableBarrels()
    {
        return this.ffo.jin();
    }
    internal void SetAvailableBarrels(float value)
    {
        this.ffo.jio(value);
    }
    /// <summary>
    /// A null or empty id both count as "no player". Check this before using GetPlayerId, which may
    /// return either.
    /// </summary>
    internal bool HasPlayer()
    {
        return !String.IsNullOrEmpty(this.ffo.jfn());
    }
    internal string GetPlayerId()
    {
        return this.ffo.jfn();
    }
    /// <summary>
    /// The scores from here through the "today" values have getters only in this part. They are
    /// changed elsewhere, not through this facade.
    /// </summary>
    internal int GetTopScore()
    {
        return this.ffo.jme();
    }
    internal int GetPersonalBest()
    {
        return this.ffo.jmg();
    }
    internal int GetMostCollected()
    {
        return this.ffo.jmo();
    }
    internal void SetMostCollected(int value)
    {
        this.ffo.jmp(value);
    }
    internal int GetMostCollectedThisTrip()
    {
        return this.ffo.jmk();
    }
    internal int GetMostCollectedTodayAchieved()
    {
        return this.ffo.jmm();
    }
    internal int GetMostCollectedToday()
    {
        return this.ffo.jmi();
    }
    /// <summary>
    /// The index is forwarded with no bounds check here. Callers can use HasPlaySample to test an
    /// index before reading it.
    /// </summary>
    internal DateTime GetPlaySample(int index)
    {
        return this.ffo.jot(index);
    }
    internal bool HasPlaySample(int index)
    {
        return this.ffo.jou(index);
    }
    internal int GetBarrelsKilled()
    {
        return this.ffo.jir();
    }
    internal void SetBarrelsKilled(int value)
    {
        this.ffo.jis(value);
    }
    internal int GetBarrelsLootedAlive()
    {
        return this.ffo.jit();
    }
    internal void SetBarrelsLootedAlive(int value)
    {
        this.ffo.jiu(value);
    }
    internal int GetBarrelsLooted()
    {
        return this.ffo.jiv();
    }
    internal void SetBarrelsLooted(int value)
    {
        this.ffo.jiw(value);
    }
    internal int GetBarrelsSmashed()
    {
        return this.ffo.jix();
    }
    internal void SetBarrelsSmashed(int value)
    {
        this.ffo.jiy(value);
    }
    internal int GetBlackouts()
    {
        return this.ffo.jiz();
    }
    internal void SetBlackouts(int value)
    {
        this.ffo.jja(value);
    }
    internal int GetGhosts()
    {
        return this.ffo.jjb();
    }
    internal void SetGhosts(int value)
    {
        this.ffo.jjc(value);
    }
    internal int GetKeys()
    {
        return this.ffo.jjd();
    }
    internal void SetKeys(int value)
    {
        this.ffo.jje(value);
    }
    internal int GetShields()
    {
        return this.ffo.jjf();
    }
    internal void SetShields(int value)
    {
        this.ffo.jjg(value);
    }
    internal int GetParts()
    {
        return this.ffo.jjh();
    }
    internal void SetParts(int value)
    {
        this.ffo.jji(value);
    }
    internal int GetHistoricalKeys()
    {
        return this.ffo.jkb();
    }
    internal void SetHistoricalKeys(int value)
    {
        this.ffo.jkc(value);
    }
    internal string GetNickname()
    {
        return this.ffo.jln();
    }
    internal void SetNickname(string nickname)
    {
        this.ffo.jlo(nickname);
    }
    /// <summary>
    /// Coin amounts are floats, so repeated small additions can pick up rounding error. Round
    /// before showing or comparing them.
    /// </summary>
    internal float GetCoinsDue()
    {
        return this.ffo.jkd();
    }
    internal void SetCoinsDue(float value)
    {
        this.ffo.jke(value);
    }
    internal float GetCoinsBarrelOut()
    {
        return this.ffo.jkf();
    }
    internal void SetCoinsBarrelOut(float value)
    {
        this.ffo.jkg(value);
    }
    internal float GetCoinsTimeShiftPause()
    {
        return this.ffo.jkh();
    }
    internal void SetCoinsTimeShiftPause(float value)
    {
        this.ffo.jki(value);
    }
    internal int GetBarrelsSwitchedOffWithoutBlackout()
    {
        return this.ffo.jkj();
    }
    internal void SetBarrelsSwitchedOffWithoutBlackout(int value)
    {
        this.ffo.jkk(value);
    }
    /// <summary>
    /// These recognition counters are plain set/get with no increment helper. Read, add and set
    /// them in one place to avoid lost updates.
    /// </summary>
    internal int GetRecognizedListeningPartnerships()
    {
        return this.ffo.jkl();
    }
    internal void SetRecognizedListeningPartnerships(int value)
    {
        this.ffo.jkm(value);
    }
    internal int GetRecognizedCoopGroups()
    {
        return this.ffo.jkn();
    }
    internal void SetRecognizedCoopGroups(int value)
    {
        this.ffo.jko(value);
    }
    internal int GetRecognizedDuels()
    {
        return this.ffo.jkp();
    }
    internal void SetRecognizedDuels(int value)
    {
        this.ffo.jkq(value);
    }
    internal int GetRecognizedPlayAloneWithFriends()
    {
        return this.ffo.jkr();
    }
    internal void SetRecognizedPlayAloneWithFriends(int value)
    {
        this.ffo.jks(value);
    }
    internal int GetRecognizedPlayAlone()
    {
        return this.ffo.jkt();
    }
    internal void SetRecognizedPlayAlone(int value)
    {
        this.ffo.jku(value);
    }
    internal int GetRecognizedReferredToClassic()
    {
        return this.ffo.jkv();
    }
    internal void SetRecognizedReferredToClassic(int value)
    {
        this.ffo.jkw(value);
    }
    internal int GetRecognizedReferred()
    {
        return this.ffo.jkx();
    }
    internal void SetRecognizedReferred(int value)
    {
        this.ffo.jky(value);
    }
    internal DateTime GetLastNextTokenTime()
    {
        return this.ffo.jna();
    }
    internal void SetLastNextTokenTime(DateTime value)
    {
        this.ffo.jnb(value);
    }
    /// <summary>
    /// A plain int with no reserved "none" value defined here. Callers decide what an unset id
    /// looks like.
    /// </summary>
    internal int GetCoopProposalId()
    {
        return this.ffo.jnc();
    }
    internal void SetCoopProposalId(int value)
    {
        this.ffo.jnd(value);
    }
}
