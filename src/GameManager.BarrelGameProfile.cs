/*
 * Exposes the fields of the PlayerData held in playerProfile as named GameManager get and set
 * methods, so other code reads and writes the current profile through this partial class. Each
 * getter returns the profile's value directly and each setter passes its argument straight
 * through, with nothing cached here. Two members do more: SetMaxTunnels also calls fui(false)
 * after storing, and AddCurrentShieldPauseTotal reads, adds and writes back. Every method
 * dereferences playerProfile, so a null profile makes any of them throw NullReferenceException.
 */
using UnityEngine;
using System;

public partial class GameManager : MonoBehaviour
{
    /// <summary>
    /// Thin facade over the stored profile playerProfile. The setters forward values with no range,
    /// null or sign check, so callers must keep counters and timers within whatever limits they need.
    /// </summary>
    internal void SetPlayerFileName(string fileName)
    {
        // The name is handed to the profile as given; no path is built and nothing is checked
        // here.
        this.playerProfile.jfm(fileName);
    }
    internal int GetMaxTunnels()
    {
        return this.playerProfile.jhf();
    }
    internal void SetMaxTunnels(int value)
    {
        this.playerProfile.jhg(value);
        // fui(false) runs after the new value is stored, so anything it reads from the profile
        // already sees the updated count; no other setter in this class makes a follow-up call.
        this.fui(false);
    }
    internal string GetPlayerFileName()
    {
        return this.playerProfile.jfd();
    }
    internal int GetCurrentPlayerDataVersion()
    {
        // Read from the manager's own field, not from playerProfile, so it does not change when a
        // different profile file is selected.
        return this.fgd;
    }
    internal bool IsCurrentPlayerFile(string fileName)
    {
        // String == compares by value, ordinal and case-sensitive, so "Save" and "save" differ; if
        // the stored name is null, passing null returns true, while an empty string does not match
        // null.
        return this.GetPlayerFileName() == fileName;
    }
    internal string GetPlayerFilePath()
    {
        return this.playerProfile.jff();
    }
    internal int GetMaxBombs()
    {
        return this.playerProfile.jhj();
    }
    internal void SetMaxBombs(int value)
    {
        this.playerProfile.jhk(value);
    }
    internal int GetBarrels()
    {
        return this.playerProfile.jhl();
    }
    internal void SetBarrels(int value)
    {
        this.playerProfile.jhm(value);
    }
    internal DateTime GetLastServerTime()
    {
        return this.playerProfile.jhn();
    }
    internal void SetLastServerTime(DateTime value)
    {
        // DateTime values are stored as given, with their Kind left unchanged, so keeping local
        // and UTC times consistent across these timestamp setters is left to the callers.
        this.playerProfile.jho(value);
    }
    internal float GetTimeShift()
    {
        return this.playerProfile.jhp();
    }
    internal void SetTimeShift(float value)
    {
        // The time shift and the other pause totals are set as a whole, so a caller that wants to
        // add to one reads it, sums and sets it; only the shield pause total has an add method.
        this.playerProfile.jhq(value);
    }
    internal DateTime GetTimeShiftPauseBegin()
    {
        return this.playerProfile.jhr();
    }
    internal void SetTimeShiftPauseBegin(DateTime value)
    {
        this.playerProfile.jhs(value);
    }
    internal float GetTimeShiftPauseTotal()
    {
        return this.playerProfile.jht();
    }
    internal void SetTimeShiftPauseTotal(float value)
    {
        this.playerProfile.jhu(value);
    }
    internal DateTime GetRefillBegin()
    {
        return this.playerProfile.jhv();
    }
    internal void SetRefillBegin(DateTime value)
    {
        this.playerProfile.jhw(value);
    }
    internal DateTime GetRefillLast()
    {
        return this.playerProfile.jhz();
    }
    internal void SetRefillLast(DateTime value)
    {
        this.playerProfile.jia(value);
    }
    internal float GetRefillPauseTotal()
    {
        return this.playerProfile.jib();
    }
    internal void SetRefillPauseTotal(float value)
    {
        this.playerProfile.jic(value);
    }
    internal DateTime GetCurrentShieldBegin()
    {
        return this.playerProfile.jid();
    }
    internal void SetCurrentShieldBegin(DateTime value)
    {
        this.playerProfile.jie(value);
    }
    internal float GetCurrentShieldPauseTotal()
    {
        return this.playerProfile.jif();
    }
    internal void AddCurrentShieldPauseTotal(float amount)
    {
        // Caches the reference so the read and the write go to the same PlayerData object. The sum
        // is read through jif and written through jig; for example, a total of 2.5 plus an amount
        // of 1.5 stores 4.0. A negative amount lowers the total, and nothing here stops it going
        // below zero.
        PlayerData playerData = this.playerProfile;
        playerData.jig(playerData.jif() + amount);
    }
    internal DateTime GetBlackoutBegin()
    {
        return this.playerProfile.jih();
    }
    internal void SetBlackoutBegin(DateTime value)
    {
        this.playerProfile.jii(value);
    }
    internal float GetBlackoutPauseTotal()
    {
        return this.playerProfile.jij();
    }
    internal void SetBlackoutPauseTotal(float value)
    {
        this.playerProfile.jik(value);
    }
    internal DateTime GetTodayBegin()
    {
        return this.playerProfile.jil();
    }
    internal void SetTodayBegin(DateTime value)
    {
        this.playerProfile.jim(value);
    }
    internal float GetAvailableBarrels()
    {
        // Available barrels are a float, unlike the int count from GetBarrels, so they can hold
        // fractional values; the two are stored apart and nothing here keeps them in step.
        return this.playerProfile.jin();
    }
    internal void SetAvailableBarrels(float value)
    {
        this.playerProfile.jio(value);
    }
    internal bool HasPlayer()
    {
        // A player exists when the id from jfn is neither null nor empty; GetPlayerId returns that
        // same value unchecked, so it may be null or empty whenever this returns false.
        return !String.IsNullOrEmpty(this.playerProfile.jfn());
    }
    internal string GetPlayerId()
    {
        return this.playerProfile.jfn();
    }
    internal int GetTopScore()
    {
        // Top score, personal best and the most-collected values for this trip and today have no
        // setter in this class, so they are read-only through this facade.
        return this.playerProfile.jme();
    }
    internal int GetPersonalBest()
    {
        return this.playerProfile.jmg();
    }
    internal int GetMostCollected()
    {
        return this.playerProfile.jmo();
    }
    internal void SetMostCollected(int value)
    {
        this.playerProfile.jmp(value);
    }
    internal int GetMostCollectedThisTrip()
    {
        return this.playerProfile.jmk();
    }
    internal int GetMostCollectedTodayAchieved()
    {
        return this.playerProfile.jmm();
    }
    internal int GetMostCollectedToday()
    {
        return this.playerProfile.jmi();
    }
    internal DateTime GetPlaySample(int index)
    {
        // The index goes straight to the profile with no bounds check here; HasPlaySample takes
        // the same index and can be called first.
        return this.playerProfile.jot(index);
    }
    internal bool HasPlaySample(int index)
    {
        return this.playerProfile.jou(index);
    }
    internal int GetBarrelsKilled()
    {
        return this.playerProfile.jir();
    }
    internal void SetBarrelsKilled(int value)
    {
        this.playerProfile.jis(value);
    }
    internal int GetBarrelsLootedAlive()
    {
        return this.playerProfile.jit();
    }
    internal void SetBarrelsLootedAlive(int value)
    {
        this.playerProfile.jiu(value);
    }
    internal int GetBarrelsLooted()
    {
        return this.playerProfile.jiv();
    }
    internal void SetBarrelsLooted(int value)
    {
        this.playerProfile.jiw(value);
    }
    internal int GetBarrelsSmashed()
    {
        return this.playerProfile.jix();
    }
    internal void SetBarrelsSmashed(int value)
    {
        this.playerProfile.jiy(value);
    }
    internal int GetBlackouts()
    {
        return this.playerProfile.jiz();
    }
    internal void SetBlackouts(int value)
    {
        this.playerProfile.jja(value);
    }
    internal int GetGhosts()
    {
        return this.playerProfile.jjb();
    }
    internal void SetGhosts(int value)
    {
        this.playerProfile.jjc(value);
    }
    internal int GetKeys()
    {
        return this.playerProfile.jjd();
    }
    internal void SetKeys(int value)
    {
        this.playerProfile.jje(value);
    }
    internal int GetShields()
    {
        return this.playerProfile.jjf();
    }
    internal void SetShields(int value)
    {
        this.playerProfile.jjg(value);
    }
    internal int GetParts()
    {
        return this.playerProfile.jjh();
    }
    internal void SetParts(int value)
    {
        this.playerProfile.jji(value);
    }
    internal int GetHistoricalKeys()
    {
        return this.playerProfile.jkb();
    }
    internal void SetHistoricalKeys(int value)
    {
        this.playerProfile.jkc(value);
    }
    internal string GetNickname()
    {
        return this.playerProfile.jln();
    }
    internal void SetNickname(string nickname)
    {
        this.playerProfile.jlo(nickname);
    }
    internal float GetCoinsDue()
    {
        // Coin amounts are floats, so repeated additions can drift; adding 0.1 ten times does not
        // give exactly 1.0, which matters if these are compared for equality.
        return this.playerProfile.jkd();
    }
    internal void SetCoinsDue(float value)
    {
        this.playerProfile.jke(value);
    }
    internal float GetCoinsBarrelOut()
    {
        return this.playerProfile.jkf();
    }
    internal void SetCoinsBarrelOut(float value)
    {
        this.playerProfile.jkg(value);
    }
    internal float GetCoinsTimeShiftPause()
    {
        return this.playerProfile.jkh();
    }
    internal void SetCoinsTimeShiftPause(float value)
    {
        this.playerProfile.jki(value);
    }
    internal int GetBarrelsSwitchedOffWithoutBlackout()
    {
        return this.playerProfile.jkj();
    }
    internal void SetBarrelsSwitchedOffWithoutBlackout(int value)
    {
        this.playerProfile.jkk(value);
    }
    internal int GetRecognizedListeningPartnerships()
    {
        // Like the other counters, these recognition totals have no add method here, so an
        // increment is written by the caller as a set of the current value plus one.
        return this.playerProfile.jkl();
    }
    internal void SetRecognizedListeningPartnerships(int value)
    {
        this.playerProfile.jkm(value);
    }
    internal int GetRecognizedCoopGroups()
    {
        return this.playerProfile.jkn();
    }
    internal void SetRecognizedCoopGroups(int value)
    {
        this.playerProfile.jko(value);
    }
    internal int GetRecognizedDuels()
    {
        return this.playerProfile.jkp();
    }
    internal void SetRecognizedDuels(int value)
    {
        this.playerProfile.jkq(value);
    }
    internal int GetRecognizedPlayAloneWithFriends()
    {
        return this.playerProfile.jkr();
    }
    internal void SetRecognizedPlayAloneWithFriends(int value)
    {
        this.playerProfile.jks(value);
    }
    internal int GetRecognizedPlayAlone()
    {
        return this.playerProfile.jkt();
    }
    internal void SetRecognizedPlayAlone(int value)
    {
        this.playerProfile.jku(value);
    }
    internal int GetRecognizedReferredToClassic()
    {
        return this.playerProfile.jkv();
    }
    internal void SetRecognizedReferredToClassic(int value)
    {
        this.playerProfile.jkw(value);
    }
    internal int GetRecognizedReferred()
    {
        return this.playerProfile.jkx();
    }
    internal void SetRecognizedReferred(int value)
    {
        this.playerProfile.jky(value);
    }
    internal DateTime GetLastNextTokenTime()
    {
        return this.playerProfile.jna();
    }
    internal void SetLastNextTokenTime(DateTime value)
    {
        // The token time and the coop proposal id are stored independently; nothing in these
        // setters links a change to one with the other.
        this.playerProfile.jnb(value);
    }
    internal int GetCoopProposalId()
    {
        return this.playerProfile.jnc();
    }
    internal void SetCoopProposalId(int value)
    {
        this.playerProfile.jnd(value);
    }
}
