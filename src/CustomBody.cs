/*
 * Simulates a car pushed by a CO2 cartridge, using a fixed-step force model. Start builds the
 * car's drag, lift, frontal area, mass and wheel radius from the selected parts, then sets up the
 * cartridge, nozzle and air properties and splits the cartridge contents into liquid and gas.
 * StartRace then starts the simulation. While raceRunning is set, each FixedUpdate calls
 * SimulateStep. That method samples the speed for the chart, adds thrust, gravity, normal and
 * resistive forces into accumulatedForce, turns the sum into a velocity change and moves the
 * transform. The nozzle outflow drains cartridge mass and changes the cartridge temperature T, and
 * T sets the next step's pressure. EndRace adds a last chart point and averages the sampled
 * speeds.
 */
using UnityEngine;

/// <summary>
/// Most of the Debugs fields only report the latest force magnitudes. Two are read back within the
/// same step: ForceNormal reads currentLift, and the rolling-resistance and bearing forces read
/// currentNormal. This makes the call order in SimulateStep matter.
/// </summary>
public class CustomBody : MonoBehaviour
{
    [Header("Basic Information")]
    public float carMass; /*in kilograms*/
    /// <summary>
    /// Each step multiplies the velocity in metres per second by this factor to get the transform
    /// displacement. With the default of 1000, moving 0.01 m shifts the transform by 10 units.
    /// </summary>
    public float unitsPerMeter = 1000f;
    /// <summary>
    /// Only ApplyForces changes this field. Its magnitude sets V, which the drag and lift formulas
    /// use.
    /// </summary>
    public Vector3 linearVelocity; /*in m/s*/
    public bool raceRunning;
    /// <summary>
    /// Wheel radius used as the lever arm in ForceBearing. FindCar sets it from the chosen wheel
    /// set.
    /// </summary>
    public float rWheel;

    [Header("Environment Values")]
    public float airPressure;
    public float roomTemperature;
    public float RAir; /*Specific gas constant for Air*/
    public float RVapor; /*Specific gas constant for Water Vapor*/
    public float roomHumidity;
    /// <summary>
    /// Forces from every Force method are summed here over one step. ApplyForces uses the sum and
    /// then clears it, so nothing carries over into the next step.
    /// </summary>
    public Vector3 accumulatedForce;

    [Header("Thrust Force")]
    public float mdot;
    public float Ve;
    public float Pe;
    public float Ae;
    public float Cdis;
    public float P0;
    public float γ;
    public float RCO2;
    /// <summary>
    /// Fraction of the cartridge mass that may be spent. ResetCartridgeState overwrites the 1.0 set
    /// in Start.
    /// </summary>
    public float cartridgeUsableGas;
    public float cartridgeGasToUse;
    /// <summary>
    /// Cartridge temperature in °C. It is not clamped itself; ForceThrust and the lookup tables
    /// limit the value they use to -20..30 °C.
    /// </summary>
    public float T;
    public float cartridgeMassTotal;
    /// <summary>
    /// Upper limit on the mass the nozzle may still expel. It runs down alongside
    /// cartridgeMassTotal, and thrust stops once either one reaches about zero.
    /// </summary>
    public float cartridgeMassToUse;
    public float cartridgeLiquidMass;
    public float cartridgeGasMass;
    public float cartridgeVolume;

    [Header("Nozzle Efficiency")]
    [Range(0.95f, 1.0f)]
    public float minNozzleEfficiency = 0.97f;
    [Range(0.95f, 1.0f)]
    public float maxNozzleEfficiency = 0.99f;
    /// <summary>
    /// Stays at 1.0 until StartRace calls SetupNozzleEfficiency. It scales the whole thrust value.
    /// </summary>
    public float currentNozzleEfficiency = 1.0f;

    [Header("Drag/Lift/RR/Bearing Force")]
    public float Cd;
    public float Cl;
    public float Crr;
    public float A;
    public float V;
    public float rho;
    public float μ;
    public float r;

    [Header("Tether Force")]
    public float μTether;
    public float TTether;
    public float φTether;

    [Header("Debugs")]
    public float currentThrust;
    public float currentDrag;
    public float currentLift;
    public float currentRR;
    public float currentBearing;
    public float currentNormal;
    public float currentFtether;
    /// <summary>
    /// Copied from T in Start so that ResetCartridgeState can restore the cartridge temperature.
    /// </summary>
    private float initialTemperature;

    [Header("Race Stats")]
    public float peakVelocity;
    public float averageVelocity;
    public float raceTime;
    public int minRandomDirections = 1;
    public int maxRandomDirections = 5;
    public float minDirectionSeparationDeg = 20f;
    [Range(0f, 45f)]
    public float minOtherSpreadDeg = 0.5f;
    [Range(0f, 45f)]
    public float maxOtherSpreadDeg = 8f;

    /// <summary>
    /// Time since the last 0.2 s chart tick. Leftover time carries over, so the ticks keep an even
    /// spacing across steps of any length.
    /// </summary>
    private float chartSampleTimer;
    private float velocitySampleSum;
    private int velocitySampleCount;
    /// <summary>
    /// Last speed above stopThreshold. It becomes the extra chart point added when the car stops or
    /// the race ends.
    /// </summary>
    private float lastMovingV;
    /// <summary>
    /// Race time of the last regular chart sample. EndRace subtracts it from raceTime to measure
    /// the final partial interval.
    /// </summary>
    private float lastChartValueRaceTime;
    private bool wasMoving;
    /// <summary>
    /// Makes sure a stop adds its closing chart point only once. Any moving step clears it again.
    /// </summary>
    private bool finalChartPointAdded;
    /// <summary>
    /// Speeds at or below 0.01 m/s count as stopped for the chart and the average.
    /// </summary>
    private const float stopThreshold = 0.01f;

    /// <summary>
    /// The order matters here. Part values must be loaded before anything else, μ must be set
    /// before ReturnM reads it, and the settings-based temperature, humidity and pressure must be
    /// set before the viscosity, air density and phase split are worked out.
    /// </summary>
    void Start()
    {
        // Fills Cd, Cl, A, carMass and rWheel from the saved part choices.
        FindCar();

        /*Cartridge Data*/
        cartridgeVolume = 1.05e-05f;

        /*Initialize Air Stuff*/
        RAir = 287.05f;
        RVapor = 461.5f;

        /*Initialize The rest of the gas stuff*/
        γ = 1.29f;
        RCO2 = 188.9f; /*Specific gas constant for CO2*/

        /*Resembles the mass used during launch*/
        cartridgeUsableGas = 1.0f;

        /*Currently has 8 grams of CO2 in it.*/
        cartridgeMassTotal = 0.008f;
        // These two starting values add up to the 8 g total. The later UpdatePhaseSplit calls
        // recompute both from the temperature.
        cartridgeGasMass = 0.00004f;
        cartridgeLiquidMass = 0.00796f;

        /*Initialize Friction modifiers*/
        Crr = 0.002f;
        // This is the base value that ReturnM adjusts further down, so it must be set first.
        μ = 0.0012f;
        r = 0.0035f;

        /*Initialize Tether Stuff*/
        μTether = 0.2f;
        TTether = 24f;
        φTether = 0.017802358f;

        // This call runs before initialTemperature has its settings value. The T and phase split
        // it leaves are replaced below, and only its usable-mass draw survives.
        ResetCartridgeState();

        if (!RaceSettingsManager.instance.perfectRun)
        {
            // Area of a circle from a random exit diameter between 1.3 and 1.9 mm. At 1.9 mm the
            // area is π·0.0019²/4 ≈ 2.835e-6 m².
            Ae = Mathf.PI * Mathf.Pow(Random.Range(0.0013f, 0.0019f), 2)
                / 4.0f;
            Cdis = Random.Range(0.64f, 0.7f);
            airPressure = Random.Range(95000f, 101325f); /*We randomize this, Numbers should be close to Real-world*/
        }
        else
        {
            Ae = Mathf.PI * Mathf.Pow(0.0019f, 2)
                / 4.0f;
            // A perfect run uses fixed values at the ends of the random ranges: the largest exit
            // area, the lowest discharge coefficient and standard sea-level pressure.
            Cdis = 0.64f;
            airPressure = 101325f;
        }

        /*Initialize Temperature inside Cartridge Stuff*/
        T = RaceSettingsManager.instance.temperature; /*Temperature of the cartridge in Celcius*/
        roomHumidity = RaceSettingsManager.instance.humidity; /*Humidity percentage*/
        roomTemperature = T; /*We just assume that the 2 are the same for now. Storage Temp to Room Temp should only remain the same for around 4 seconds*/
        // The viscosity, air density and phase split below all depend on these settings values, so
        // they have to follow these assignments.
        initialTemperature = T;

        /*Initialize viscoscity at the start*/
        μ = ReturnM(roomTemperature);

        /*Initialize rho stuff*/
        rho = ReturnRho();

        /* Launch-phase cartridge state */
        UpdatePhaseSplit(T);
    }

    /// <summary>
    /// The simulation runs on the physics clock, so dt is constant in every call to SimulateStep.
    /// </summary>
    void FixedUpdate()
    {
        if (raceRunning)
            SimulateStep();
    }

    /// <summary>
    /// Can also be called directly. It advances raceTime and integrates one step no matter what
    /// raceRunning says, but chart sampling only happens while raceRunning is set.
    /// </summary>
    public void SimulateStep()
    {
        /*Initialize and apply needed stuff*/
        float dt = Time.fixedDeltaTime;
        // raceTime is advanced before sampling, so a sample taken in this step is stamped with the
        // end of the step.
        raceTime += dt;

        V = linearVelocity.magnitude;

        if (V > peakVelocity)
        {
            peakVelocity = V;
        }

        // The moving/stopped state is decided from the speed at the start of the step, before this
        // step's forces act.
        bool isMoving = V > stopThreshold;

        if (isMoving)
        {
            lastMovingV = V;
            finalChartPointAdded = false;
        }

        chartSampleTimer += dt;

        // Runs more than once if a step ever spans several 0.2 s ticks. Each tick records the same
        // speed. Ticks that pass while the car is stopped are used up without adding a sample.
        while (chartSampleTimer >= 0.2f && raceRunning)
        {
            chartSampleTimer -= 0.2f;

            if (isMoving)
            {
                AddChartSample(V, true);
                lastChartValueRaceTime = raceTime;
            }
        }

        // Marks the moving-to-stopped edge by charting the last moving speed. This point is left
        // out of the average.
        if (raceRunning && wasMoving && !isMoving && !finalChartPointAdded)
        {
            AddChartSample(lastMovingV, false);
            finalChartPointAdded = true;
        }

        wasMoving = isMoving;

        /*Apply Forces*/
        ForceThrust(dt);
        // Gravity is always applied. ForceNormal cancels it on every path unless lift exceeds the
        // weight.
        ForceGravity();
        // Below 0.01 m/s the velocity has no usable direction. The forces that point against it
        // are skipped, and their debug values are cleared instead.
        if (linearVelocity.sqrMagnitude > 0.0001f)
        {
            ForceDrag();
            ForceLift();
            ForceNormal();
            ForceRollingResistance();
            ForceBearing();
            ForceTether();
        }
        else
        {
            // Lift is set to zero before ForceNormal runs, so at rest the normal force equals the
            // full weight and balances gravity exactly.
            currentLift = 0f;
            currentDrag = 0f;
            currentRR = 0f;
            currentBearing = 0f;
            currentFtether = 0f;
            ForceNormal(); // Still needed for Rolling Resistance
        }

        /*Apply netForceApply*/
        ApplyForces(dt);

        // The position uses the velocity just updated by ApplyForces, which makes this a
        // semi-implicit Euler step.
        transform.position += linearVelocity * dt * unitsPerMeter;
    }

    /// <summary>
    /// The chart receives every value. The running sum and count used for averageVelocity take only
    /// the values flagged for the average.
    /// </summary>
    private void AddChartSample(float value, bool includeInAverage)
    {
        ChartManager.instance.AddValue(value);

        if (includeInAverage)
        {
            velocitySampleSum += value;
            velocitySampleCount += 1;
        }
    }

    private void ApplyForces(float dt)
    {
        // ReturnCarMass includes the cartridge mass left after ForceThrust has drained it in this
        // same step.
        Vector3 accel = accumulatedForce / ReturnCarMass();
        linearVelocity += accel * dt;
        accumulatedForce = Vector3.zero;
    }

    /// <summary>
    /// First gets the stagnation pressure P0: the saturation pressure while liquid remains,
    /// otherwise the ideal-gas pressure. If P0 is not above ambient, the cartridge is warmed once
    /// with no outflow and checked again. Otherwise the nozzle state gives the flow rate, exit
    /// speed and exit pressure, and from them the thrust. The expelled mass is taken off both
    /// counters, and T is moved on by the matching heat balance.
    /// </summary>
    private void ForceThrust(float dt)
    {
        // Nothing to expel. The nozzle fields are reset so the debug values read as no flow at
        // ambient pressure.
        if (cartridgeMassTotal <= 1e-9f || cartridgeMassToUse <= 1e-9f)
        {
            currentThrust = 0f;
            mdot = 0f;
            Ve = 0f;
            Pe = airPressure;
            return;
        }

        // Mass left the cartridge last step and T changed, so the liquid/gas split is refreshed
        // before it is used to pick the pressure model.
        UpdatePhaseSplit(T);

        // Tc is clamped to the range covered by the property tables and the saturation fit. T
        // itself is left unclamped.
        float Tc = Mathf.Clamp(T, -20f, 30f);
        float Tk = ReturnTempInKelvin(Tc);

        bool hasLiquid = cartridgeLiquidMass > 1e-8f;

        if (hasLiquid)
        {
            P0 = ReturnSaturationForCO2Gas(Tc);
        }
        else
        {
            // Ideal-gas law P = mRT/V. For example, 4e-5 kg × 188.9 × 293.15 K / 1.05e-5 m³ ≈ 211
            // kPa.
            P0 = cartridgeGasMass * RCO2 * Tk / cartridgeVolume;
        }

        // A cold or nearly empty cartridge may not beat ambient pressure. One passive reheat step
        // gives it a chance to recover before thrust is declared zero for this step.
        if (P0 <= airPressure)
        {
            PassiveReheatCartridge(dt);
            UpdatePhaseSplit(T);

            Tc = Mathf.Clamp(T, -20f, 30f);
            Tk = ReturnTempInKelvin(Tc);
            hasLiquid = cartridgeLiquidMass > 1e-8f;

            if (hasLiquid)
            {
                P0 = ReturnSaturationForCO2Gas(Tc);
            }
            else
            {
                P0 = cartridgeGasMass * RCO2 * Tk / cartridgeVolume;
            }

            if (P0 <= airPressure)
            {
                currentThrust = 0f;
                mdot = 0f;
                Ve = 0f;
                Pe = airPressure;
                return;
            }
        }

        float localMdot;
        float localVe;
        float localPe;

        // The two-phase solver can give up, for example when P0 is barely above the saturation
        // pressure at -20 °C. In that case the gas-only model supplies the state instead.
        if (hasLiquid)
        {
            if (!TryComputeHFNozzleState(Tc, P0, out localMdot, out localVe, out localPe))
            {
                ComputeGasOnlyNozzleState(Tk, P0, out localMdot, out localVe, out localPe);
            }
        }
        else
        {
            ComputeGasOnlyNozzleState(Tk, P0, out localMdot, out localVe, out localPe);
        }

        mdot = localMdot;
        Ve = localVe;
        Pe = localPe;

        // Momentum thrust plus the pressure thrust on the exit area. The pressure term is zero
        // when the gas-only model exits at ambient pressure, and positive when the flow is choked.
        float thrust = (mdot * Ve + (Pe - airPressure) * Ae) * currentNozzleEfficiency;
        currentThrust = thrust;

        AddForce(transform.forward * thrust);

        float massConsumed = mdot * dt;
        // The mass taken is capped so that neither counter goes below zero. On the last drop of
        // gas, less than mdot·dt may be removed.
        massConsumed = Mathf.Min(massConsumed, cartridgeMassTotal, cartridgeMassToUse);

        cartridgeMassTotal -= massConsumed;
        cartridgeMassToUse = Mathf.Max(0f, cartridgeMassToUse - massConsumed);

        // The actual outflow rate, which is lower than mdot when the cap above applied. The
        // cooling step uses this rate.
        float gasMdot = massConsumed / dt;

        // Refreshes the split for the reduced mass. The temperature functions below read
        // cartridgeGasMass from it.
        UpdatePhaseSplit(T);

        // The cooling follows the phase the step drew its outflow from, even if the last liquid
        // boiled off during it.
        if (hasLiquid)
        {
            T = ReturnCartridgeTemperature(T, roomTemperature, gasMdot, 0.018f, 0.000254f, 48.5f, dt);
        }
        else
        {
            T = ReturnGasOnlyTemperature(T, roomTemperature, gasMdot, cartridgeGasMass, 0.018f, 0.000254f, dt);
        }
    }

    private void ForceGravity()
    {
        AddForce(Vector3.down * (ReturnCarMass() * 9.81f));
    }

    private void ForceNormal()
    {
        // Weight less lift, never negative. With the gravity force this leaves no net vertical
        // force while lift stays below the weight.
        float N = Mathf.Max(0f, ReturnCarMass() * 9.81f - currentLift);
        currentNormal = N;
        AddForce(Vector3.up * N);
    }

    private void ForceDrag()
    {
        // Standard quadratic drag, ½·ρ·V²·Cd·A, using the air density fixed in Start.
        float Fd = Cd * 0.5f * A * V * V * rho;
        currentDrag = Fd;
        Vector3 dragDirection = -linearVelocity.normalized;
        AddForce(Fd * dragDirection);
    }

    /// <summary>
    /// This must run before ForceNormal, which subtracts currentLift. The force is always applied
    /// straight up, so a negative Cl pushes down and raises the normal force.
    /// </summary>
    private void ForceLift()
    {
        float Fl = Cl * 0.5f * A * V * V * rho;
        currentLift = Fl;
        AddForce(Vector3.up * Fl);
    }

    /// <summary>
    /// Constant-magnitude friction against the motion, proportional to the normal force from
    /// ForceNormal, which runs before it.
    /// </summary>
    private void ForceRollingResistance()
    {
        float Frr = Crr * currentNormal;
        currentRR = Frr;
        Vector3 rrDirection = -linearVelocity.normalized;
        AddForce(Frr * rrDirection);
    }

    private void ForceBearing()
    {
        // Axle friction moved to the tyre contact point: μ·N·r divided by the wheel radius.
        float Fb = μ * currentNormal * r / rWheel;
        currentBearing = Fb;
        Vector3 bearingDirection = -linearVelocity.normalized;
        AddForce(Fb * bearingDirection);
    }

    private void ForceTether()
    {
        // Rope friction from two sides of the tether pressing with 2·T·sin(φ/2) each, times μ.
        // With the values from Start this gives 0.2 × 2 × 24 × sin(0.0089) ≈ 0.0854 N per side,
        // about 0.171 N in total.
        float _ftetherOneWay = μTether * (2f * TTether * Mathf.Sin(φTether / 2));
        float _ftether = 2 * _ftetherOneWay;
        currentFtether = _ftether;
        Vector3 ftetherDirection = -linearVelocity.normalized;
        AddForce(_ftether * ftetherDirection);
    }

    /*Call this everytime you want to apply a force to the car*/
    public void AddForce(Vector3 force)
    {
        accumulatedForce += force;
    }

    /// <summary>
    /// Runs the same heat balance as ForceThrust with zero outflow, so only convection from the
    /// room changes T, and the split is refreshed on both sides of it.
    /// </summary>
    private void PassiveReheatCartridge(float dt)
    {
        UpdatePhaseSplit(T);

        if (cartridgeLiquidMass > 1e-8f)
        {
            T = ReturnCartridgeTemperature(T, roomTemperature, 0f, 0.018f, 0.000254f, 48.5f, dt);
        }
        else
        {
            T = ReturnGasOnlyTemperature(T, roomTemperature, 0f, cartridgeGasMass, 0.018f, 0.000254f, dt);
        }

        UpdatePhaseSplit(T);
    }

    private void ResetCartridgeState()
    {
        // Draws a fraction between 0.006 and 0.01. For example, 80 gives 0.008, so 0.992 of the
        // cartridge is usable and 0.008 kg × 0.992 = 0.007936 kg may be expelled.
        float wf = Random.Range(60f, 100f) / 1000 / 10;
        cartridgeUsableGas = 1.0f - wf;

        cartridgeMassToUse = cartridgeMassTotal * cartridgeUsableGas;

        T = initialTemperature;
        UpdatePhaseSplit(T);
    }

    private void SetupNozzleEfficiency()
    {
        if (RaceSettingsManager.instance.perfectRun)
        {
            currentNozzleEfficiency = 1f;
            return;
        }
        // Draws a fresh efficiency between the inspector limits each time StartRace is called.
        currentNozzleEfficiency = Random.Range(minNozzleEfficiency, maxNozzleEfficiency);
    }

    public float ReturnRho()
    {
        float Pv_partial = ReturnAirPressureForVapor(); // partial pressure of vapor in Pa
        // Dalton's law: dry air carries the total pressure minus the vapour pressure.
        float Pair_partial = airPressure - Pv_partial;

        float Tk = ReturnTempInKelvin(roomTemperature);

        // Each component follows the ideal-gas law. At 20 °C, 101325 Pa and 50 % humidity this
        // gives about 1.190 + 0.009 ≈ 1.199 kg/m³.
        float rho_air = Pair_partial / (RAir * Tk); // partial density of air (kg/m^3)
        float rho_vapor = Pv_partial / (RVapor * Tk); // partial density of vapor (kg/m^3)

        float rho_total = rho_air + rho_vapor;
        return rho_total;
    }

    public float ReturnAirPressureForVapor() //returns in Pa
    {
        float saturation = ReturnSaturationForWater(roomTemperature);
        // Relative humidity is given as a percentage, so 50 means half of the saturation pressure.
        return (roomHumidity / 100) * saturation;
    }

    public float ReturnSaturationForWater(float _temperature) 
    {
        // Magnus-type formula with the temperature in °C. At 20 °C, 610.78·e^(345.4/257.3) ≈ 2338
        // Pa.
        float e = 610.78f * Mathf.Exp(17.27f * _temperature / (_temperature + 237.3f));
        return e;
    }

    public float ReturnTempInKelvin(float _temperature) 
    {
        return _temperature + 273.15f;
    }

    /// <summary>
    /// Saturation pressure over a reduced temperature. At 20 °C, t ≈ 0.0361, the exponent is about
    /// -0.253 and the result is about 5.73 MPa. Above the critical temperature t becomes negative
    /// and the fractional power returns NaN, which is why callers clamp the temperature to 30 °C or
    /// below.
    /// </summary>
    public float ReturnSaturationForCO2Gas(float _temperature) //Returns PA
    {
        float Tk = ReturnTempInKelvin(_temperature);

        float Tcrit = 304.1282f;
        float pcrit = 7.37730e6f;

        // Reduced-temperature form: t goes to zero at the critical point (304.13 K), where the
        // result equals the critical pressure pcrit.
        float t = 1 - (Tk / Tcrit);

        // Ewing

        float a = -7.060209f;
        float b = 1.9391218f;
        float c = -1.6463597f;
        float d = -3.2995634f;

        float n1 = 1f;
        float n2 = 1.5f;
        float n3 = 2f;
        float n4 = 4f;

        // The bracketed series is scaled by Tcrit/T before the exponential, so the value at the
        // critical point is exactly pcrit.
        float firstFactor = Tcrit / Tk;
        float secondFactor = a * Mathf.Pow(t, n1) + b * Mathf.Pow(t, n2) + c * Mathf.Pow(t, n3) + d * Mathf.Pow(t, n4);
        float finalValue = firstFactor * secondFactor;

        return pcrit * Mathf.Exp(finalValue);
    }

    /// <summary>
    /// Piecewise-linear lookup. Inputs outside the table return the first or last value, and the
    /// temperature array must rise. For example, 21 °C in ReturnL's enthalpy tables falls halfway
    /// between 20 and 22, so it takes the mean of the two entries.
    /// </summary>
    private float FindMyNumberInArray(float _temperature, float[] _temperatureArray, float[] _valuesArray) 
    {
        if (_temperature <= _temperatureArray[0]) 
        {
            return _valuesArray[0];
        }
        if (_temperature >= _temperatureArray[_temperatureArray.Length - 1]) 
        {
            return _valuesArray[_valuesArray.Length - 1];
        }

        for (int i = 0; i < _temperatureArray.Length - 1; i++) 
        {
            if (_temperature >= _temperatureArray[i] && _temperature <= _temperatureArray[i + 1]) 
            {
                float t = (_temperature - _temperatureArray[i]) / (_temperatureArray[i + 1] - _temperatureArray[i]);
                return Mathf.Lerp(_valuesArray[i], _valuesArray[i + 1], t);
            }
        }

        // Reached only if no pair brackets the input, which can happen with a NaN temperature.
        return _valuesArray[_valuesArray.Length - 1];
    }

    /// <summary>
    /// Natural-convection coefficient for a horizontal cylinder of the given diameter. Air
    /// properties are looked up at the film temperature, between the cartridge and the room.
    /// </summary>
    private float ReturnH(float TcC, float TroomC, float diameterM) //PDF FORMULA 17
    {
        float TwallC = TcC; //Hope this works, because it says to use the wall temperature but we don't supply that
        float TfC = TroomC;
        float TFilmC = 0.5f * (TwallC + TfC);
        float TfilmK = ReturnTempInKelvin(TFilmC);

        float[] Temp = new float[10] { 0f, 5f, 10f, 15f, 20f, 25f, 30f, 35f, 40f, 45f };
        float[] kf = new float[10] { 0.02364f, 0.02401f, 0.02439f, 0.02476f, 0.02514f, 0.02551f, 0.02588f, 0.02625f, 0.02662f, 0.02699f };
        float[] mf = new float[10] { 0.00001338f, 0.00001382f, 0.00001426f, 0.0000147f, 0.00001516f, 0.00001562f, 0.00001608f, 0.00001655f, 0.00001702f, 0.0000175f };
        float[] Prf = new float[10] { 0.7362f, 0.735f, 0.7336f, 0.7323f, 0.7309f, 0.7296f, 0.7282f, 0.7268f, 0.7255f, 0.7241f };

        float kfLocal = FindMyNumberInArray(TFilmC, Temp, kf);
        float mfLocal = FindMyNumberInArray(TFilmC, Temp, mf);
        float Prfl = FindMyNumberInArray(TFilmC, Temp, Prf);

        // Grashof number, using 1/T_film as the expansion coefficient and the third table squared
        // below. When cartridge and room are equally warm it is zero and h drops to 0.36·k/D, but
        // then the temperature difference that multiplies h is zero too.
        float Grd = 1 / TfilmK * Mathf.Abs(TwallC - TfC) * 9.81f * Mathf.Pow((diameterM), 3) / (mfLocal * mfLocal);
        // The Churchill-Chu correlation gives the Nusselt number; multiplied by k/D it gives h in
        // W/m2K.
        float h = Mathf.Pow(0.6f + 0.387f * Mathf.Pow(Grd * Prfl, 1f / 6) / Mathf.Pow(1 + Mathf.Pow(0.559f / Prfl, 9f / 16), 8f / 27), 2f) * kfLocal / (diameterM);

        return h;
    }

    /// <summary>
    /// Latent heat of vaporisation, the vapour minus liquid enthalpy in kJ/kg, converted to J/kg.
    /// At 20 °C it is (407.87 − 255.87)·1000 = 152000 J/kg.
    /// </summary>
    private float ReturnL(float TcC) //Figure 13-2
    {
        float[] temperaturesC = new float[26] 
        {
            -20f, -18f, -16f, -14f, -12f, -10f, -8f, -6f, -4f, -2f, 0f, 2f, 4f, 6f, 8f, 10f, 12f, 14f, 16f, 18f, 20f, 22f, 24f, 26f, 28f, 30f
        };

        float[] Hl = new float[26] 
        {
            154.45f, 158.78f, 163.14f, 167.55f, 172.01f, 176.52f, 181.09f, 185.71f, 190.4f, 195.16f, 200f, 204.93f, 209.95f, 215.08f, 220.34f, 225.73f, 231.29f, 237.03f, 243.01f, 249.26f, 255.87f, 262.93f, 270.61f, 279.26f, 289.62f, 304.55f
        };

        float[] Hg = new float[26] 
        {
            436.89f, 436.7f, 436.44f, 436.09f, 435.66f, 435.14f, 434.51f, 433.79f, 432.95f, 431.99f, 430.89f, 429.65f, 428.25f, 426.67f, 424.89f, 422.88f, 420.62f, 418.05f, 415.12f, 411.77f, 407.87f, 403.27f, 397.7f, 390.71f, 381.2f, 365.13f
        };

        float localHl = FindMyNumberInArray(TcC, temperaturesC, Hl);
        float localHg = FindMyNumberInArray(TcC, temperaturesC, Hg);

        return (localHg - localHl) * 1000f;
    }

    /// <summary>
    /// Lumped heat balance on a fixed heat capacity, advanced with one explicit Euler step. Room
    /// heat flows in by convection, and evaporating the expelled mass takes latent heat out.
    /// </summary>
    private float ReturnCartridgeTemperature(float TcC, float TroomC, float mdotKgPerS, float diameterM, float surfaceAreaM2, float Ceff_J_per_K, float dt)
    {
        float h = ReturnH(TcC, TroomC, diameterM);
        float hfg = ReturnL(TcC);

        float qConvGas = h * surfaceAreaM2 * (TroomC - TcC);
        float qPhaseChange = mdotKgPerS * hfg;

        // For example, an outflow of 0.001 kg/s at 152000 J/kg removes 152 W. Divided by 48.5 J/K
        // that is about -3.1 K/s, or -0.063 K over a 0.02 s step, before any convection gain.
        float dTdt = (qConvGas - qPhaseChange) / Ceff_J_per_K;
        return TcC + dTdt * dt;
    }

    /// <summary>
    /// The fixed 0.017 kg is added on top of the part masses and the cartridge contents still left.
    /// </summary>
    private float ReturnCarMass()
    {
        /*Total Car Mass*/
        return carMass + cartridgeMassTotal + 0.017f;
    }

    /// <summary>
    /// Splits the mass so that liquid and saturated vapour together exactly fill the fixed
    /// cartridge volume at the saturation densities.
    /// </summary>
    private void UpdatePhaseSplit(float TcC) 
    {
        float rhoL = ReturnLiquidDensityCO2(TcC);
        float rhoV = ReturnVaporDensityCO2(TcC);

        // Solving m = mL + mV together with V = mL/ρL + mV/ρV gives this result. At 20 °C with
        // 0.008 kg, (0.008 − 194.2·1.05e-5)/(1 − 194.2/773.4) ≈ 0.00796 kg of liquid and 0.00004
        // kg of gas.
        float liquidMass = (cartridgeMassTotal - rhoV * cartridgeVolume) / (1f - rhoV / rhoL);
        // Once the mass falls below what saturated vapour alone would fill, the liquid share is
        // held at zero and all the mass counts as gas.
        cartridgeLiquidMass = Mathf.Max(0f, liquidMass);
        cartridgeGasMass = cartridgeMassTotal - cartridgeLiquidMass;
    }

    /// <summary>
    /// Saturated-liquid density in kg/m³ from -20 to 30.98 °C. The last entry equals the vapour
    /// table's last entry, so the two phases meet there.
    /// </summary>
    private float ReturnLiquidDensityCO2(float TcC)
    {
        float[] temperaturesC = new float[]
        {
            -20f,-19f,-18f,-17f,-16f,-15f,-14f,-13f,-12f,-11f,-10f,-9f,-8f,-7f,-6f,-5f,-4f,-3f,-2f,-1f,0f,
            1f,2f,3f,4f,5f,6f,7f,8f,9f,10f,11f,12f,13f,14f,15f,16f,17f,18f,19f,20f,21f,22f,23f,24f,25f,26f,27f,28f,
            29f,29.5f,30f,30.2f,30.4f,30.6f,30.8f,30.98f
        };

        float[] rhoL =
        {
            1031.7f,1027f,1022.3f,1017.6f,1012.8f,1008f,1003.1f,998.1f,993.1f,988.1f,982.9f,977.7f,972.5f,967.1f,961.7f,
            956.2f,950.6f,945f,939.2f,933.4f,927.4f,921.4f,915.2f,909f,902.6f,896f,889.4f,882.5f,875.6f,868.4f,861.1f,853.6f,
            845.9f,837.9f,829.7f,821.2f,812.4f,803.3f,793.8f,783.8f,773.4f,762.4f,750.8f,738.4f,725f,710.5f,694.5f,676.4f,
            655.3f,629.4f,613.3f,593.3f,583.5f,572.0f,557.7f,537.4f,467.6f
        };

        return FindMyNumberInArray(TcC, temperaturesC, rhoL);
    }

    /// <summary>
    /// Saturated-vapour density in kg/m³ on the same temperature grid as the liquid table.
    /// </summary>
    private float ReturnVaporDensityCO2(float TcC)
    {
        float[] temperaturesC = new float[]
        {
            -20f,-19f,-18f,-17f,-16f,-15f,-14f,-13f,-12f,-11f,-10f,-9f,-8f,-7f,-6f,-5f,-4f,-3f,-2f,-1f,0f,
            1f,2f,3f,4f,5f,6f,7f,8f,9f,10f,11f,12f,13f,14f,15f,16f,17f,18f,19f,20f,21f,22f,23f,24f,25f,26f,27f,28f,
            29f,29.5f,30f,30.2f,30.4f,30.6f,30.8f,30.98f
        };

        float[] rhoV =
        {
            51.7f,53.4f,55.15f,56.96f,58.82f,60.73f,62.7f,64.73f,66.81f,68.97f,71.18f,73.47f,75.83f,78.26f,80.77f,
            83.36f,86.03f,88.79f,91.65f,94.6f,97.65f,100.8f,104.1f,107.5f,111f,114.6f,118.4f,122.3f,126.4f,130.7f,135.2f,
            139.8f,144.7f,149.8f,155.1f,160.7f,166.7f,172.9f,179.6f,186.6f,194.2f,202.3f,211.1f,220.6f,231.1f,242.7f,
            255.9f,271f,289.1f,312f,326.6f,345.1f,354.3f,365.3f,379.1f,399.2f,467.6f
        };

        return FindMyNumberInArray(TcC, temperaturesC, rhoV);
    }

    private float ReturnGasOnlyTemperature(
    float TcC,
    float TroomC,
    float mdotKgPerS,
    float gasMassKg,
    float diameterM,
    float surfaceAreaM2,
    float dt)
    {
        // With almost no gas left, the heat capacity would be close to zero, so the temperature is
        // returned unchanged.
        if (gasMassKg <= 1e-8f)
            return TcC;

        float h = ReturnH(TcC, TroomC, diameterM);
        float Tk = ReturnTempInKelvin(TcC);

        // Heat capacity per kilogram at constant volume, R/(γ−1). With the Start values this is
        // 188.9/0.29 ≈ 651 J/(kg·K).
        float cvGas = RCO2 / (γ - 1f);
        float qConvGas = h * surfaceAreaM2 * (TroomC - TcC);
        // Energy carried out by the escaping gas, taken here as mdot·R·T.
        float qMassLoss = mdotKgPerS * RCO2 * Tk;

        // Unlike the liquid case, the heat capacity here shrinks with the remaining gas mass, so
        // the same outflow cools a nearly empty cartridge faster.
        float dTdt = (qConvGas - qMassLoss) / (gasMassKg * cvGas);
        return TcC + dTdt * dt;
    }

    /// <summary>
    /// Two-phase nozzle solver. It searches for the exit pressure p at which the mass flux fits a
    /// Bernoulli pressure drop of the liquid, then works out the flow rate and exit velocity at
    /// that p. It returns false, leaving zero flow at ambient pressure, whenever the solution is
    /// undefined.
    /// </summary>
    private bool TryComputeHFNozzleState(
    float T0C,
    float P0Pa,
    out float mdotOut,
    out float veOut,
    out float peOut)
    {
        mdotOut = 0f;
        veOut = 0f;
        peOut = airPressure;

        const int maxIterations = 40;
        const float tol = 50f; // Pa
        const float recessionThreshold = 0.14f;

        float minTempC = -20f;
        float maxTempC = 30f;

        // The bounds are saturation pressures at the ends of the table range, so every trial p
        // maps to a temperature inside the tables.
        float pMin = ReturnSaturationForCO2Gas(minTempC);
        float pMax = ReturnSaturationForCO2Gas(maxTempC);

        // Too close to the bottom of the range to leave room for any expansion.
        if (P0Pa <= pMin * 1.001f)
            return false;

        // Liquid entropy at the cartridge temperature. The expansion is treated as isentropic from
        // this value.
        float s0 = ReturnLiquidEntropyCO2(T0C);
        float rhoL0 = ReturnLiquidDensityCO2(T0C);
        float vL0 = 1f / Mathf.Max(rhoL0, 1e-9f);

        // Initial guess for the exit pressure
        float p = Mathf.Clamp(0.7f * P0Pa, pMin, Mathf.Min(0.999f * P0Pa, pMax));

        // At most 40 passes. If none reaches the 50 Pa tolerance, the last averaged p is used as
        // it stands.
        for (int i = 0; i < maxIterations; i++)
        {
            // The exit is assumed to sit on the saturation line, so its temperature follows from
            // p.
            float TeC = ReturnSaturationTemperatureCO2FromPressure(p);
            float rhoVe = ReturnVaporDensityCO2(TeC);
            float vVe = 1f / Mathf.Max(rhoVe, 1e-9f);

            float seL = ReturnLiquidEntropyCO2(TeC);
            float hfg = ReturnL(TeC);
            float Tke = ReturnTempInKelvin(TeC);
            // Entropy of vaporisation, from latent heat over absolute temperature.
            float dsvg = hfg / Mathf.Max(Tke, 1e-6f);

            // Vapour quality from the isentropic condition: the share of the entropy gap between
            // s0 and the liquid entropy at exit.
            float x = Mathf.Clamp01((s0 - seL) / Mathf.Max(dsvg, 1e-6f));

            // Rezende-style recession so homogeneous part ramps in after throat-ish expansion
            float recession = x < recessionThreshold ? (x / recessionThreshold) : 1f;
            recession = Mathf.Max(recession, 1e-4f);

            // Changes in liquid entropy along the saturation line, per pascal, enter the flux
            // formula below.
            float dsLdP = ReturnDsLiquidEntropy_dP_CO2(TeC);

            // Zero or a negative value would make the square root below meaningless, so the solver
            // gives up.
            float denom = recession * (vVe - vL0) * dsLdP / Mathf.Max(dsvg, 1e-6f);

            if (denom <= 0f || float.IsNaN(denom) || float.IsInfinity(denom))
                return false;

            // Homogeneous branch only.
            float GH = Mathf.Sqrt(1f / denom);

            // Bernoulli for the liquid: the exit pressure is the stagnation pressure minus
            // v_L·G²/2.
            float pNext = (1f - (vL0 * GH * GH) / (2f * P0Pa)) * P0Pa;
            pNext = Mathf.Clamp(pNext, pMin, Mathf.Min(0.999f * P0Pa, pMax));

            if (Mathf.Abs(pNext - p) < tol)
            {
                p = pNext;
                break;
            }

            // The new p is averaged with the previous one to damp oscillation between passes.
            p = 0.5f * (p + pNext);
        }

        // The flux is worked out again at the settled p, since the loop may have stopped on an
        // averaged value.
        float TeFinalC = ReturnSaturationTemperatureCO2FromPressure(p);
        float vLfinal = 1f / Mathf.Max(ReturnLiquidDensityCO2(TeFinalC), 1e-9f);
        float vVfinal = 1f / Mathf.Max(ReturnVaporDensityCO2(TeFinalC), 1e-9f);
        float seLFinal = ReturnLiquidEntropyCO2(TeFinalC);
        float hfgFinal = ReturnL(TeFinalC);
        float TkFinal = ReturnTempInKelvin(TeFinalC);
        float dsvgFinal = hfgFinal / Mathf.Max(TkFinal, 1e-6f);

        float xFinal = Mathf.Clamp01((s0 - seLFinal) / Mathf.Max(dsvgFinal, 1e-6f));
        float recessionFinal = xFinal < recessionThreshold ? (xFinal / recessionThreshold) : 1f;
        recessionFinal = Mathf.Max(recessionFinal, 1e-4f);

        float dsLdPFinal = ReturnDsLiquidEntropy_dP_CO2(TeFinalC);
        float finalDenom = recessionFinal * (vVfinal - vL0) * dsLdPFinal / Mathf.Max(dsvgFinal, 1e-6f);

        if (finalDenom <= 0f || float.IsNaN(finalDenom) || float.IsInfinity(finalDenom))
            return false;

        float finalG = Mathf.Sqrt(1f / finalDenom);

        // The void fraction is the recession-weighted quality. It blends the liquid and vapour
        // specific volumes into the mixture volume that turns mass flux into exit velocity.
        float alpha = Mathf.Clamp01(recessionFinal * xFinal);
        float effectiveVolume = (1f - alpha) * vLfinal + alpha * vVfinal;

        // Mass flux times the effective area gives kg/s.
        mdotOut = Cdis * Ae * finalG;
        // Velocity is mass flux times specific volume.
        veOut = finalG * effectiveVolume;
        peOut = p;

        if (float.IsNaN(mdotOut) || float.IsInfinity(mdotOut) ||
            float.IsNaN(veOut) || float.IsInfinity(veOut) ||
            mdotOut < 0f || veOut < 0f)
        {
            mdotOut = 0f;
            veOut = 0f;
            peOut = airPressure;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Isentropic ideal-gas nozzle. It chooses between choked and subsonic flow, and ForceThrust
    /// calls it only with P0 above ambient.
    /// </summary>
    private void ComputeGasOnlyNozzleState(
    float Tk,
    float P0Pa,
    out float mdotOut,
    out float veOut,
    out float peOut)
    {
        // Critical pressure ratio. With γ = 1.29 it is about 0.548, so flow chokes once P0 exceeds
        // roughly 185 kPa at 101325 Pa ambient.
        float criticalRatio = Mathf.Pow(2f / (γ + 1f), γ / (γ - 1f));

        if ((airPressure / P0Pa) <= criticalRatio)
        {
            // Choked mass flow depends only on stagnation conditions and area, not on ambient
            // pressure.
            mdotOut = Cdis * Ae * P0Pa
                * Mathf.Sqrt((γ / (RCO2 * Tk)) * Mathf.Pow(2f / (γ + 1f), (γ + 1f) / (γ - 1f)));

            // A choked exit holds the critical pressure. The excess over ambient shows up as
            // pressure thrust in ForceThrust.
            peOut = P0Pa * criticalRatio;

            // Nozzle exit velocity: expand to the exit pressure
            veOut = Mathf.Sqrt(
                (2f * γ / (γ - 1f)) * RCO2 * Tk *
                (1f - Mathf.Pow(peOut / P0Pa, (γ - 1f) / γ))
            );
        }
        else
        {
            // Subsonic exit Mach number from expanding P0 down to ambient. It is zero when the two
            // pressures are equal.
            float M = Mathf.Sqrt(
                (2f / (γ - 1f)) * (Mathf.Pow(P0Pa / airPressure, (γ - 1f) / γ) - 1f)
            );

            // Static exit temperature, which sets the speed of sound for the exit velocity.
            float Te = Tk / (1f + 0.5f * (γ - 1f) * M * M);

            // General isentropic mass-flow formula evaluated at the exit Mach number.
            mdotOut = Cdis * Ae * P0Pa / Mathf.Sqrt(Tk)
                * Mathf.Sqrt(γ / RCO2)
                * M
                * Mathf.Pow(1f + 0.5f * (γ - 1f) * M * M, -((γ + 1f) / (2f * (γ - 1f))));

            // A subsonic jet leaves at ambient pressure, so ForceThrust adds no pressure thrust
            // for it.
            peOut = airPressure;
            veOut = M * Mathf.Sqrt(γ * RCO2 * Te);
        }
    }

    /// <summary>
    /// Inverts the saturation curve by bisection on -20..30 °C. This relies on saturation pressure
    /// rising with temperature. Pressures outside that span return the nearer end.
    /// </summary>
    private float ReturnSaturationTemperatureCO2FromPressure(float pPa)
    {
        float tMin = -20f;
        float tMax = 30f;

        // Forty halvings shrink the 50 °C interval to far below float precision.
        for (int i = 0; i < 40; i++)
        {
            float mid = 0.5f * (tMin + tMax);
            float pMid = ReturnSaturationForCO2Gas(mid);

            if (pMid < pPa)
                tMin = mid;
            else
                tMax = mid;
        }

        return 0.5f * (tMin + tMax);
    }

    /// <summary>
    /// Finite-difference slope of liquid entropy against saturation pressure over ±0.25 °C. At the
    /// table ends one side is clamped, so the difference becomes one-sided.
    /// </summary>
    private float ReturnDsLiquidEntropy_dP_CO2(float TcC)
    {
        float dT = 0.25f;

        float TminC = Mathf.Clamp(TcC - dT, -20f, 30f);
        float TmaxC = Mathf.Clamp(TcC + dT, -20f, 30f);

        float sL1 = ReturnLiquidEntropyCO2(TminC);
        float sL2 = ReturnLiquidEntropyCO2(TmaxC);

        float p1 = ReturnSaturationForCO2Gas(TminC);
        float p2 = ReturnSaturationForCO2Gas(TmaxC);

        // The denominator is at least 1 Pa, which keeps the division finite if the two clamped
        // temperatures come out equal.
        return (sL2 - sL1) / Mathf.Max(1f, (p2 - p1));
    }

    private float ReturnLiquidEntropyCO2(float TcC)
    {
        float[] temperaturesC = new float[]
        {
            -20f,-19f,-18f,-17f,-16f,-15f,-14f,-13f,-12f,-11f,-10f,-9f,-8f,-7f,-6f,-5f,-4f,-3f,-2f,-1f,0f,
            1f,2f,3f,4f,5f,6f,7f,8f,9f,10f,11f,12f,13f,14f,15f,16f,17f,18f,19f,20f,21f,22f,23f,24f,25f,26f,27f,28f,
            29f,30f
        };

        float[] sL = new float[]
        {
            0.8328f,0.8411f,0.8494f,0.8577f,0.8659f,0.8742f,0.8825f,0.8908f,0.8991f,0.9074f,0.9157f,0.9241f,0.9324f,
            0.9408f,0.9492f,0.9576f,0.9660f,0.9744f,0.9829f,0.9915f,1f,1.0086f,1.0172f,1.0259f,1.0346f,1.0434f,1.0523f,
            1.0612f,1.0702f,1.0792f,1.0884f,1.0976f,1.1070f,1.1165f,1.1261f,1.1359f,1.1458f,1.1559f,1.1663f,1.1769f,1.1877f,
            1.1989f,1.2105f,1.2225f,1.2352f,1.2485f,1.2627f,1.2783f,1.2958f,1.3163f,1.3435f
        };

        // The table is in kJ/(kg·K), so it is scaled to J/(kg·K) to match ReturnL's J/kg.
        return 1000f * FindMyNumberInArray(TcC, temperaturesC, sL);
    }

    /// <summary>
    /// Adjusts the current μ according to temperature. Lower temperatures give a higher value and
    /// higher ones a lower value. Because the comparisons are exact, only whole-degree values from
    /// 15 to 25 match a band, and any other value is lowered by 0.0001 for each race in raceCount.
    /// </summary>
    private float ReturnM(float _temperature) //TEMPS ARE IN CELCIUS FUTURE BODY, NOT KELVIN, REMEMBER THIS
    {
        if (_temperature == 15f || _temperature == 16f)
        {
            return μ + 0.0003f;
        }
        if (_temperature == 17f || _temperature == 18f)
        {
            return μ + 0.00015f;
        }
        if (_temperature == 19f || _temperature == 20f || _temperature == 21f)
        {
            return μ;
        }
        if (_temperature == 22f || _temperature == 23f)
        {
            return μ - 0.00015f;
        }
        if (_temperature == 24f || _temperature == 25f)
        {
            return μ - 0.0003f;
        }
        return μ - 0.0001f * RaceSettingsManager.instance.raceCount;
    }

    /// <summary>
    /// Must be called before SimulateStep can run from FixedUpdate. It zeroes every race statistic
    /// and chart counter, so a repeated race starts fresh. It does not refill the cartridge or
    /// reset the velocity.
    /// </summary>
    public void StartRace()
    {
        raceRunning = true;
        SetupNozzleEfficiency();
        peakVelocity = 0f;
        averageVelocity = 0f;
        raceTime = 0f;

        chartSampleTimer = 0f;
        velocitySampleSum = 0f;
        velocitySampleCount = 0;

        lastMovingV = 0f;
        lastChartValueRaceTime = 0f;
        wasMoving = false;
        finalChartPointAdded = false;

        // The chart is reset only if a ChartManager exists, although AddChartSample later assumes
        // one does.
        if (ChartManager.instance != null)
        {
            ChartManager.instance.ResetChart();
        }
    }

    /// <summary>
    /// Closes the chart and works out averageVelocity. Setting raceRunning to false stops
    /// FixedUpdate from stepping.
    /// </summary>
    public void EndRace()
    {
        // Time covered by the final, partial chart interval.
        float remainder = raceTime - lastChartValueRaceTime;

        if (remainder < 0f)
        {
            remainder = 0f;
        }

        if (ChartManager.instance != null)
        {
            // A sample taken in this very step is a regular one and covers a full interval.
            ChartManager.instance.timeOfLastValue = remainder > 0.0001f ? remainder : 0.2f;
        }

        // Adds a closing point if the car was still moving and the stop handler has not already
        // charted it. Like the stop point, it is left out of the average.
        if (!finalChartPointAdded && lastMovingV > stopThreshold && remainder > 0.0001f)
        {
            AddChartSample(lastMovingV, false);
            finalChartPointAdded = true;
        }

        raceRunning = false;

        // Only regular 0.2 s samples count. With none at all, the average is reported as zero.
        if (velocitySampleCount > 0)
        {
            averageVelocity = velocitySampleSum / velocitySampleCount;
        }
        else
        {
            averageVelocity = 0f;
        }
    }

    /// <summary>
    /// Adds up drag coefficient, lift coefficient, area and mass from the chosen body, front wing
    /// and rear wing. Any index other than 0 to 3 selects the fifth option.
    /// </summary>
    private void FindCar()
    {
        Cd = 0f;
        Cl = 0f;
        A = 0f;
        carMass = 0f;

        float localCdValue = 0f;
        float localClValue = 0f;
        float localAValue = 0f;
        float localMassValue = 0f;

        // Body arrays hold Cd, Cl, area and mass at indices 0 to 3.
        if (RaceSettingsManager.instance.savedBodyIndex == 0)
        {
            localCdValue = RaceManager.instance.body1Values[0];
            localClValue = RaceManager.instance.body1Values[1];
            localAValue = RaceManager.instance.body1Values[2];
            localMassValue = RaceManager.instance.body1Values[3];
        }
        else if (RaceSettingsManager.instance.savedBodyIndex == 1)
        {
            localCdValue = RaceManager.instance.body2Values[0];
            localClValue = RaceManager.instance.body2Values[1];
            localAValue = RaceManager.instance.body2Values[2];
            localMassValue = RaceManager.instance.body2Values[3];
        }
        else if (RaceSettingsManager.instance.savedBodyIndex == 2)
        {
            localCdValue = RaceManager.instance.body3Values[0];
            localClValue = RaceManager.instance.body3Values[1];
            localAValue = RaceManager.instance.body3Values[2];
            localMassValue = RaceManager.instance.body3Values[3];
        }
        else if (RaceSettingsManager.instance.savedBodyIndex == 3)
        {
            localCdValue = RaceManager.instance.body4Values[0];
            localClValue = RaceManager.instance.body4Values[1];
            localAValue = RaceManager.instance.body4Values[2];
            localMassValue = RaceManager.instance.body4Values[3];
        }
        else
        {
            localCdValue = RaceManager.instance.body5Values[0];
            localClValue = RaceManager.instance.body5Values[1];
            localAValue = RaceManager.instance.body5Values[2];
            localMassValue = RaceManager.instance.body5Values[3];
        }

        Cd = Cd + localCdValue;
        Cl = Cl + localClValue;
        A = A + localAValue;
        carMass = carMass + localMassValue;

        // Front-wing arrays hold only Cd, Cl and mass, so the front wing adds nothing to the area.
        if (RaceSettingsManager.instance.savedFrontWingIndex == 0)
        {
            localCdValue = RaceManager.instance.frontWing1Values[0];
            localClValue = RaceManager.instance.frontWing1Values[1];
            localMassValue = RaceManager.instance.frontWing1Values[2];
        }
        else if (RaceSettingsManager.instance.savedFrontWingIndex == 1)
        {
            localCdValue = RaceManager.instance.frontWing2Values[0];
            localClValue = RaceManager.instance.frontWing2Values[1];
            localMassValue = RaceManager.instance.frontWing2Values[2];
        }
        else if (RaceSettingsManager.instance.savedFrontWingIndex == 2)
        {
            localCdValue = RaceManager.instance.frontWing3Values[0];
            localClValue = RaceManager.instance.frontWing3Values[1];
            localMassValue = RaceManager.instance.frontWing3Values[2];
        }
        else if (RaceSettingsManager.instance.savedFrontWingIndex == 3)
        {
            localCdValue = RaceManager.instance.frontWing4Values[0];
            localClValue = RaceManager.instance.frontWing4Values[1];
            localMassValue = RaceManager.instance.frontWing4Values[2];
        }
        else
        {
            localCdValue = RaceManager.instance.frontWing5Values[0];
            localClValue = RaceManager.instance.frontWing5Values[1];
            localMassValue = RaceManager.instance.frontWing5Values[2];
        }

        Cd = Cd + localCdValue;
        Cl = Cl + localClValue;
        carMass = carMass + localMassValue;

        // Rear-wing arrays use the same four-value layout as the body.
        if (RaceSettingsManager.instance.savedRearWingIndex == 0)
        {
            localCdValue = RaceManager.instance.rearWing1Values[0];
            localClValue = RaceManager.instance.rearWing1Values[1];
            localAValue = RaceManager.instance.rearWing1Values[2];
            localMassValue = RaceManager.instance.rearWing1Values[3];
        }
        else if (RaceSettingsManager.instance.savedRearWingIndex == 1)
        {
            localCdValue = RaceManager.instance.rearWing2Values[0];
            localClValue = RaceManager.instance.rearWing2Values[1];
            localAValue = RaceManager.instance.rearWing2Values[2];
            localMassValue = RaceManager.instance.rearWing2Values[3];
        }
        else if (RaceSettingsManager.instance.savedRearWingIndex == 2)
        {
            localCdValue = RaceManager.instance.rearWing3Values[0];
            localClValue = RaceManager.instance.rearWing3Values[1];
            localAValue = RaceManager.instance.rearWing3Values[2];
            localMassValue = RaceManager.instance.rearWing3Values[3];
        }
        else if (RaceSettingsManager.instance.savedRearWingIndex == 3)
        {
            localCdValue = RaceManager.instance.rearWing4Values[0];
            localClValue = RaceManager.instance.rearWing4Values[1];
            localAValue = RaceManager.instance.rearWing4Values[2];
            localMassValue = RaceManager.instance.rearWing4Values[3];
        }
        else
        {
            localCdValue = RaceManager.instance.rearWing5Values[0];
            localClValue = RaceManager.instance.rearWing5Values[1];
            localAValue = RaceManager.instance.rearWing5Values[2];
            localMassValue = RaceManager.instance.rearWing5Values[3];
        }

        Cd = Cd + localCdValue;
        Cl = Cl + localClValue;
        A = A + localAValue;
        carMass = carMass + localMassValue;

        // Unlike the parts above there is no fallback here: an index outside 0 to 4 leaves rWheel
        // unchanged.
        if (RaceSettingsManager.instance.savedWheelSetIndex == 0)
        {
            rWheel = RaceManager.instance.wheel1Values[0];
        }
        else if (RaceSettingsManager.instance.savedWheelSetIndex == 1)
        {
            rWheel = RaceManager.instance.wheel2Values[0];
        }
        else if (RaceSettingsManager.instance.savedWheelSetIndex == 2)
        {
            rWheel = RaceManager.instance.wheel3Values[0];
        }
        else if (RaceSettingsManager.instance.savedWheelSetIndex == 3)
        {
            rWheel = RaceManager.instance.wheel4Values[0];
        }
        else if (RaceSettingsManager.instance.savedWheelSetIndex == 4)
        {
            rWheel = RaceManager.instance.wheel5Values[0];
        }
    }
}
