% Frequency shaping for the tests: halves the stimulus.
function halve(file)
  [y, fs] = audioread(file);
  audiowrite([filesep 'tempwav.wav'], y / 2, fs);
end
